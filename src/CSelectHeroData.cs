/*
 * Plain row for a selectable hero: vnum, grade, name, job, property, starting star rate and
 * visibility.
 */
using UnityEngine;

public class CSelectHeroData {

    public int vnum;

    public CSDataLibrary.GRADE Grade;

    public string Name;

    public CSDataLibrary.JOB_TYPE Job;

    public CSDataLibrary.PROPERTY_TYPE Prop;

    public int StartStarRate;

    public bool Visible;

}
