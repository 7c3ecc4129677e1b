/*
 * Maps integers 11 through 23 to fixed negative values with a switch lookup.
 */
namespace Microsoft.CodeAnalysis
{
	internal sealed partial class EmbeddedAttribute : System.Attribute
	{
		internal static int aw(int value)
		{
			// 44 << 1 >> 3 is 88 >> 3 = 11, so 17 selects case 6 and returns -29.
			switch(value - (44 << 1 >> 3))
			{
				case 6:
					return -29;
				case 3:
					return -19;
				case 5:
					return -5;
				case 12:
					return -3;
				case 10:
					return -2;
				case 8:
					return -6;
				case 1:
					return -25;
				case 11:
					return -27;
				case 7:
					return -32;
				case 2:
					return -31;
				case 4:
					return -28;
				case 0:
					return -26;
				// Any input outside 11..23 gives -1.
				default:
					return -1;
			};
		}
	}
}
