/// <summary>
/// Pairs a name, empty by default, with an integer value.
/// </summary>
public class ScoreLine
{
	public int Value;
	public string Name = string.Empty;
}
