namespace DrasaNia
{
	public enum RaidEventType
	{
		Start,
		End,
		Block
	}
}
