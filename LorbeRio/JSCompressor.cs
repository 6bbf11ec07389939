using System;
using System.Text;

namespace LorbeRio
{
	/// <summary>
	/// Drops carriage returns, tabs and the spaces that begin a line; line feeds stay, so a
	/// "//" comment in a script still ends at its line. With Enabled false the text is unchanged.
	/// </summary>
	public class JSCompressor
	{
		private bool Enabled;

		public JSCompressor(bool Enabled)
		{
			this.Enabled=Enabled;
		}


		public string Compress(string InpStr)
		{
			if(!Enabled)
			{
				return InpStr;
			}

			StringBuilder sb=new StringBuilder();

			bool lineStart=true;
			foreach(char c in InpStr)
			{
				if( (c=='\r') || (c=='\t') )
				{
					continue;
				}

				if(lineStart && c==' ')
				{
					continue;
				}

				sb.Append(c);
				lineStart=(c=='\n');
			}

			return sb.ToString();
		}
	}
}
