using System;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public class PrioritySet
	{
		public bool MainscreenL1, MainscreenL2, SubscreenL1, SubscreenL2, SubscreenL3, SubscreenOBJ;
		public bool ColorMathBG, ColorMathL1, ColorMathL2;
		public int ColorMathMinusSubscreen, ColorMathHalfIntensity;

		public PrioritySet(int index) { throw new NotImplementedException(); }
	}
}
