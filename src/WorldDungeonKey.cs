/*
 * Key for a dungeon made from world, act, stage and difficulty, for use in hash-based collections.
 * Equals and GetHashCode both depend on exactly these four fields, so keys equal by value give the
 * same hash.
 */
using UnityEngine;

public sealed class WorldDungeonKey
{
    /// <summary>
    /// 월드.
    /// </summary>
    public WORLD_TYPE world;

    /// <summary>
    /// 페이즈.
    /// </summary>
    public int act;

    /// <summary>
    /// 스테이지.
    /// </summary>
    public int stage;

    /// <summary>
    /// 난이도.
    /// </summary>
    public DUNGEON_DIFFICULTY difficulty;

    public WorldDungeonKey(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
    {
        this.world = world;

        this.act = act;

        this.stage = stage;

        this.difficulty = difficulty;
    }

    /// <summary>
    /// The hash is taken from a string that joins the four fields with underscores, so act 2 and
    /// stage 5 put "_2_5_" into it. The fields are public and can be changed. Changing one after
    /// the key is stored in a dictionary changes its hash, and the entry can then no longer be
    /// found.
    /// </summary>
    public override int GetHashCode()
    {
        string hashKeyString = string.Empty +
            this.world + "_" +
            this.act + "_" +
            this.stage + "_" +
            this.difficulty;

        return hashKeyString.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        // The as cast gives null for null or any other type, so those compare unequal. Otherwise
        // all four fields must match, the same fields that feed the hash.
        WorldDungeonKey key = obj as WorldDungeonKey;
        return key != null &&
            key.world == this.world &&
            key.act == this.act &&
            key.stage == this.stage &&
            key.difficulty == this.difficulty;
    }
}
