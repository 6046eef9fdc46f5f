/*
 * Serializable data record holding an effect object, a parent object and five boolean switches.
 */
using UnityEngine;

[System.Serializable]
public class AttachedEffect : object {
    public GameObject effectObject = null;
	public GameObject parentObject = null;
	public bool enable = false;
	public bool world = false;
	public bool dyanmic = false;
	public bool bNoChangeCosutme = false;
}
