/*
 * Holds hero costume stats, star-based exchange costs, and activation and max levels for active,
 * passive and leader skills. Only CHeroCostumeData has logic: FACE builds a name string from its
 * id and Name.
 */
using CSDataLibrary;

public class CHeroCostumeData
{
	public int id;
	public PROPERTY_TYPE prop;
    public string Name;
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

	public string FACE
	{
		get
		{
			// D6 pads the id to six digits, so id 1234 with Name "Red" gives "C001234_Red". Ids
			// longer than six digits are written in full.
			string strIdx = string.Format("C{0:D6}", this.id);

            strIdx = strIdx + "_" + this.Name;

			return strIdx;
		}
	}
}

public class HeroItemExchange
{
	public int Star;
	public int ExchangePay;
	public int ExchangeLock;
}

public class SSkillLevelInfo
{
	public int active_activation_0;
	public int active_max_0;

	public int active_activation_1;
	public int active_max_1;
	
    public int active_activation_2;
    public int active_max_2;

	public int passive_activation;
	public int passive_max;

	public int leader_activation;
	public int leader_max;
}
