namespace ULIB.Models
{
	/// <summary>
	/// A member of a named target: the method to call with parameters, or the field or property to
	/// set to value. Strings start empty, since the serializer cannot write null ones.
	/// </summary>
	public class UBaseModel
	{
		public int id;
		public string label = "";
		public string target = "";
		public string member = "";
		public object[] parameters;
		public object value;
	}

	public class UCommand : UBaseModel
	{
		public bool IsPrevios;
	}

	public class UCompare : UBaseModel
	{
		/// <summary>One of &lt; &lt;= == &gt;= &gt; !=</summary>
		public string condition = "==";
	}

	public class UValue : UBaseModel
	{
		public bool changed;
		public object min;
		public object max;
	}
}
