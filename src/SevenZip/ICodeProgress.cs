using System;using System.Net;using System.Diagnostics;using System.Windows.Forms;using System.Xml;using System.IO;using System.Drawing; using System.Threading;
namespace SevenZip
{
	// the type of Code's progress parameter; FileUnCompress hands in null
	public interface ICodeProgress
	{
	}
}
