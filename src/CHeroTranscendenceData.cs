/*
 * Holds the stat values of one hero at one transcendence step, keyed by vnum and Transcendence,
 * with no logic of its own.
 */
using UnityEngine;
using CSDataLibrary;

public class CHeroTranscendenceData
{
	public int vnum;
	public int Transcendence;
	public int ATK;
	public int DEF;
	public int HP;
	public float AtkSpeed;
	public float MoveSpeed;
	public float AtkRange;
	public int AtkCount;
	public float CriRate;
	public float CriDmgRate;
	public int AccuracyRate;
	public int ResistRate;
	public float RecoveryRate;
}
