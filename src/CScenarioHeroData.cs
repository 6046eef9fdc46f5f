/*
 * Describes a preset party of up to five heroes for one scenario id. Each slot gives a hero id,
 * star rating, level and two skill levels, and one cool-time value applies to the whole set. The
 * class is plain data with no behavior.
 */
using UnityEngine;

public class CScenarioHeroData
{
    public int id;
    /// <summary>
    /// Slots 01 to 05 repeat this same five-field layout.
    /// </summary>
    public int ScenarioHero01Id;
    public int ScenarioHero01Star; 
    public int ScenarioHero01Level; 
    public int ScenarioHero01SkillLv01;
    public int ScenarioHero01SkillLv02;
    public int ScenarioHero02Id;
    public int ScenarioHero02Star; 
    public int ScenarioHero02Level; 
    public int ScenarioHero02SkillLv01;
    public int ScenarioHero02SkillLv02;
    public int ScenarioHero03Id;
    public int ScenarioHero03Star; 
    public int ScenarioHero03Level; 
    public int ScenarioHero03SkillLv01;
    public int ScenarioHero03SkillLv02;
    public int ScenarioHero04Id;
    public int ScenarioHero04Star; 
    public int ScenarioHero04Level; 
    public int ScenarioHero04SkillLv01;
    public int ScenarioHero04SkillLv02;
    public int ScenarioHero05Id;
    public int ScenarioHero05Star; 
    public int ScenarioHero05Level; 
    public int ScenarioHero05SkillLv01;
    public int ScenarioHero05SkillLv02;
    public int ScenarioHeroCoolTime;
}
