/*
 * Holds a fixed eight-slot party of long ids plus a leader slot index, where -1 means no leader.
 * Count and RefreshLeader treat a 0 slot as empty. The indexer maps 0–7 onto the named fields, and
 * RefreshLeader uses it to repair the leader after slots change. The == and != operators compare
 * values, while Equals and GetHashCode keep reference identity.
 */
using System;

public class Party
{
  /// <summary>
  /// Holds the slot index 0–7 of the leader; -1, set by the default constructor and RefreshLeader,
  /// means there is none.
  /// </summary>
  public int leader;
  public long slot0;
  public long slot1;
  public long slot2;
  public long slot3;
  public long slot4;
  public long slot5;
  public long slot6;
  public long slot7;

  public Party()
  {
    leader = -1;
    slot0 = 0;
    slot1 = 0;
    slot2 = 0;
    slot3 = 0;
    slot4 = 0;
    slot5 = 0;
    slot6 = 0;
    slot7 = 0;
  }

  // Copy Constructor
  public Party(Party p)
  {
    leader = p.leader;
    slot0 = p.slot0;
    slot1 = p.slot1;
    slot2 = p.slot2;
    slot3 = p.slot3;
    slot4 = p.slot4;
    slot5 = p.slot5;
    slot6 = p.slot6;
    slot7 = p.slot7;
  }

  /// <summary>
  /// Slots beyond the array's length keep 0, and entries past index 7 are ignored. The leader is
  /// stored as given, without checks.
  /// </summary>
  public Party(int leader, long[] p)
  {
    this.leader = leader;
    if (0 < p.Length) slot0 = p[0];
    if (1 < p.Length) slot1 = p[1];
    if (2 < p.Length) slot2 = p[2];
    if (3 < p.Length) slot3 = p[3];
    if (4 < p.Length) slot4 = p[4];
    if (5 < p.Length) slot5 = p[5];
    if (6 < p.Length) slot6 = p[6];
    if (7 < p.Length) slot7 = p[7];
  }

  public Party(int leader,
               long slot0,
               long slot1,
               long slot2,
               long slot3,
               long slot4,
               long slot5,
               long slot6,
               long slot7)
  {
    this.leader = leader;
    this.slot0 = slot0;
    this.slot1 = slot1;
    this.slot2 = slot2;
    this.slot3 = slot3;
    this.slot4 = slot4;
    this.slot5 = slot5;
    this.slot6 = slot6;
    this.slot7 = slot7;
  }

  /// <summary>
  /// Equals and GetHashCode use reference identity while == compares values. Two copies made with
  /// the copy constructor are therefore == but not Equals, and hash collections treat them as
  /// distinct keys.
  /// </summary>
  public override bool Equals(object obj)
  {
    return base.Equals(obj);
  }
  public override int GetHashCode()
  {
    return base.GetHashCode();
  }

  public long this[int i]
  {
    get
    {
      // A fresh array is built on every read. An index of 8 or more throws ArgumentException,
      // while a negative index throws IndexOutOfRangeException from the array.
      long[] slot = { slot0, slot1, slot2, slot3, slot4, slot5, slot6, slot7 };
      if (i < slot.Length)
        return slot[i];
      throw new ArgumentException(string.Format("Wrong Party slot index: {0}", i));
    }
    set
    {
      switch (i)
      {
        case 0:
          slot0 = value; break;
        case 1:
          slot1 = value; break;
        case 2:
          slot2 = value; break;
        case 3:
          slot3 = value; break;
        case 4:
          slot4 = value; break;
        case 5:
          slot5 = value; break;
        case 6:
          slot6 = value; break;
        case 7:
          slot7 = value; break;
        default:
          throw new ArgumentException(string.Format("Wrong Party slot index: {0}", i));
      }
    }
  }

  /// <summary>
  /// Counts slots holding a positive id; zero and negative values are skipped.
  /// </summary>
  public int Count
  {
    get
    {
      int count = 0;
      if (slot0 > 0) count++;
      if (slot1 > 0) count++;
      if (slot2 > 0) count++;
      if (slot3 > 0) count++;
      if (slot4 > 0) count++;
      if (slot5 > 0) count++;
      if (slot6 > 0) count++;
      if (slot7 > 0) count++;

      return count;
    }
  }

  /// <summary>
  /// Returns the 1-based position among slots 0–5 only, so ids in slots 6 and 7 give 0. Passing 0
  /// matches the first empty slot in that range, and with duplicate ids the first match wins.
  /// </summary>
  public int GetPartySlot(long id)
  {
    if (slot0 == id) return 1;
    if (slot1 == id) return 2;
    if (slot2 == id) return 3;
    if (slot3 == id) return 4;
    if (slot4 == id) return 5;
    if (slot5 == id) return 6;

    return 0;
  }

  /// <summary>
  /// Example: with leader 2 and slot2 cleared, slot0 empty and slot1 = 55, the leader becomes 1. If
  /// all eight slots are empty, the leader becomes -1. A stored leader outside 0–7, other than -1,
  /// throws from the indexer.
  /// </summary>
  public void RefreshLeader()
  {
    if (leader != -1 && this[leader] != 0)
      return;

    leader = -1;
    for (int i = 0; i < 8; ++i)
    {
      if (this[i] != 0)
      {
        leader = i;
        break;
      }
    }
  }

  /// <summary>
  /// Returns a new snapshot, so writing into it does not change the party.
  /// </summary>
  public long[] GetPartySlotArr()
  {
    long[] guids = { slot0, slot1, slot2, slot3, slot4, slot5, slot6, slot7 };
    return guids;
  }

  public static bool operator ==(Party a, Party b)
  {
    if (ReferenceEquals(a, b))
      return true;
    // The casts to object make these null tests skip this operator, so it does not recurse.
    if ((object)a == null || (object)b == null)
      return false;

    return a.leader == b.leader
           && a.slot0 == b.slot0
           && a.slot1 == b.slot1
           && a.slot2 == b.slot2
           && a.slot3 == b.slot3
           && a.slot4 == b.slot4
           && a.slot5 == b.slot5
           && a.slot6 == b.slot6
           && a.slot7 == b.slot7;
  }

  public static bool operator !=(Party a, Party b)
  {
    return !(a == b);
  }
}
