// Replacement for the StringBufferTemporary string builder library: the members the scripts use.
using System.Text;

namespace StringBufferTemporary
{
	public class Sbt
	{
		readonly StringBuilder builder = new StringBuilder(1024);

		public static Sbt large { get { return new Sbt(); } }

		public static Sbt operator +(Sbt sbt, string s)
		{
			sbt.builder.Append(s);
			return sbt;
		}

		public int Length { get { return builder.Length; } set { builder.Length = value; } }
		public void Remove(int start, int length) { builder.Remove(start, length); }
		public bool IsNullOrEmpty() { return builder.Length == 0; }
		public static explicit operator string(Sbt sbt) { return sbt.builder.ToString(); }
		public override string ToString() { return builder.ToString(); }
	}
}
