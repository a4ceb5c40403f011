/*
 * Names seven ways of combining operands A, B and C, numbered 1 to 7.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
	[ComVisible(false)]
	public enum FormulaType
	{		
		APlusB = 1,		
		AMinusB = 2,		
		APlusBPlusC = 3,		
		APlusBMinusC = 4,		
		AMinusBPlusC = 5,		
		AMinusBMinusC = 6,		
		ATimesB = 7
	}
}
