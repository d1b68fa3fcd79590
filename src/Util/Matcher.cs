/*
 * Matches byte sequences against a pattern with one ByteMatcher per position. A pattern can be
 * built from exact bytes, from nullable bytes where null means any byte, or from text parsed as
 * pairs of hex characters. In the text form, an 'X' or 'x' pair matches any byte, and "//" starts
 * a comment that runs to the end of the line.
 */
namespace DwarfManager.Util
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Text;
	
	public class Matcher
	{
		private ByteMatcher[] byteMatchers;
		
		public Matcher(string pattern)
		{
			Parse(pattern);
		}
		public Matcher(byte[] bytes)
		{
			this.byteMatchers = new ByteMatcher[bytes.Length];
			for (int b = 0; b < bytes.Length; b++)
			{
				this.byteMatchers[b] = new ExactByteMatcher(bytes[b]);
			}
		}
		public Matcher(byte?[] bytes)
		{
			this.byteMatchers = new ByteMatcher[bytes.Length];
			for (int b = 0; b < bytes.Length; b++)
			{
				if (bytes[b] != null)
				{
					this.byteMatchers[b] = new ExactByteMatcher((byte)bytes[b]);
				}
				else
				{
					this.byteMatchers[b] = new AnyByteMatcher();
				}
			}
		}
		public Matcher(ByteMatcher[] matchers)
		{
			this.byteMatchers = matchers;
		}
		/// <summary>
		/// When the high character is not 'X', the two hex digits combine as high*16+low; "1F"
		/// gives (1&lt;&lt;4)+15 = 31. When it is 'X', the low character is ignored.
		/// </summary>
		private ByteMatcher MakeMatcher(int highChar, int lowChar)
		{
			if (Char.ToUpper((char)highChar) != 'X')
			{
				int high = Int32.Parse(((char)highChar).ToString(),
				                       System.Globalization.NumberStyles.AllowHexSpecifier);
				int low = Int32.Parse(((char)lowChar).ToString(),
				                      System.Globalization.NumberStyles.AllowHexSpecifier);
				return new ExactByteMatcher((byte)((high<<4)+low));
			}
			return new AnyByteMatcher();
		}
		private void Parse(string pattern)
		{
			StringReader sr = new StringReader(pattern);
			List<ByteMatcher> byteMatch = new List<ByteMatcher>();
			// hold is -2 when no first digit is waiting; an unpaired trailing character is dropped
			// when the loop ends.
			int hold = -2;
			int state = 0;
			for (; ;)
			{
				int ichar = sr.Read();
				if (ichar < 0)
				{
					break;
				}
				// A lone '/' is only a separator, so the char after it is read as usual.
				if (state == 1 && ichar != '/')
				{
					state = 0;
				}
				// Inside a comment (state 2) a '/' changes nothing, and only a newline returns to
				// state 0.
				if (ichar == '/')
				{
					if (state == 0)
					{
						state = 1;
					}
					else if (state == 1)
					{
						state = 2;
					}
				}
				else if (state == 2)
				{
					if (ichar == '\n')
					{
						state = 0;
					}
				}
				else
				{
					// Spaces and punctuation are skipped, so "4D 5A" and "4D5A" both produce two
					// matchers.
					if (Char.IsLetterOrDigit((char)ichar))
					{
						if (hold == -2)
						{
							hold = ichar;
						}
						else
						{
							byteMatch.Add(this.MakeMatcher(hold, ichar));
							hold = -2;
						}
					}
				}
			}
			this.byteMatchers = byteMatch.ToArray();
		}
		
		/// <summary>
		/// Compares one matcher per byte starting at idx, and fails if the pattern would read at or
		/// past max before it is finished.
		/// </summary>
		public bool Matches(ref byte[] bytes, int idx, int max)
		{
			foreach (ByteMatcher bm in this.byteMatchers)
			{
				if (idx >= max)
				{
					return false;
				}
				if (!bm.Matches(bytes[idx++]))
				{
					return false;
				}
			}
			return true;
		}
		public int Length
		{
			get
			{
				return this.byteMatchers.Length;
			}
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach(ByteMatcher bm in this.byteMatchers)
			{
				sb.Append(bm.ToString()).Append(' ');
			}
			return sb.ToString();
		}
	}
}
