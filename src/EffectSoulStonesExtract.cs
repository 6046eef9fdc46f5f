/*
 * Shows a hero in its slot, turns off all extract effects, then turns on the one that matches the
 * hero's Prop value.
 */
using UnityEngine;

public class EffectSoulStonesExtract : MonoBehaviour
{
    public HeroSlot heroSlot;

    public GameObject[] extractEffectsForProp = new GameObject[5];

    public void Initialize(CharacterInformation mtlHero)
    {
        heroSlot.Initialize(mtlHero);

        for (int i = 0; i < extractEffectsForProp.Length; i++) {
            if (extractEffectsForProp[i] != null) {
                extractEffectsForProp[i].SetActive(false);
            }
        }

        // Prop is treated as 1-based, so Prop 3 selects index 2, and 0 or below clamps to index 0;
        // values past the array end show no effect.
        int index = System.Math.Max(0, (int)mtlHero.proto.Prop - 1);
        if (index < extractEffectsForProp.Length && extractEffectsForProp[index] != null) {
            extractEffectsForProp[index].SetActive(true);
        }
    }
}
