/*
 * Declares a component that adds nothing of its own; all behaviour comes from FusionScript.
 */
using UnityEngine;

public class GemCraftScript : FusionScript {	
}
