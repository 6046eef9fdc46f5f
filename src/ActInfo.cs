/*
 * Groups the StageInfo records of one act in a dictionary keyed by string.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActInfo
{
	public Dictionary<string, StageInfo> stageInfos;
}
