/*
 * Abstract base for levelled items: derived classes supply the level caps and exp figures, while
 * id, level, star rate, exp and the new-item flag are shared fields.
 */
using System;

public abstract class BaseInformation
{
  public abstract Int32 LEVEL { get; }
  public abstract Int32 MAX_LEVEL { get; }
  public abstract Int32 MAX_EXP { get; }
  public abstract Int32 FUSION_EXP { get; }

  public long id;
  public int level = 1;
  public int star_rate = 1;
  public int exp;

  public bool bNewItem = false;
}
