/// <summary>
/// World boss ids. A BOSS_ID is the boss number the server sends, which is also the act of the
/// boss's world boss stage; it converts to and from int.
/// </summary>
public class BOSS
{
	public struct BOSS_ID
	{
		readonly int value;

		public BOSS_ID(int value)
		{
			this.value = value;
		}

		public static implicit operator BOSS_ID(int value)
		{
			return new BOSS_ID(value);
		}

		public static implicit operator int(BOSS_ID id)
		{
			return id.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
