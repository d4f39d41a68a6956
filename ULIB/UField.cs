/*
 * Pairs a name with a value of any type; the name starts empty rather than null.
 */
namespace ULIB
{
	public class UField
	{
		public object  	value;
		public string  	name = "";
	}
}
