/*
 * Three-member enum whose explicit values rise from Log (0) through Warning to Error (2).
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

namespace ULIB.Tools
{
	enum ULogType
	{
		Log = 0,
		Warning = 1,
		Error = 2,
	}

}
