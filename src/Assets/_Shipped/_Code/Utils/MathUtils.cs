/*
 * Reduces a pair of integers to their lowest ratio by dividing both by their greatest common
 * divisor, which is found by repeated subtraction.
 */
using System;

namespace Brilarex.Utils.Math{
	public class MathUtils {

		#region CTOR

		public MathUtils () {}

		#endregion CTOR

		/// <summary>
		/// Example: 12 and 8 give a GCD of 4, so the outputs are 3 and 2. When the GCD is 0, both
		/// outputs are 0 and the method returns false.
		/// </summary>
		public static bool GetRatio(int a, int b, out int lowest_a, out int lowest_b){
			int gcd = CalculateGCD (a, b);
			if (gcd == 0) {
				lowest_a = lowest_b = 0;
				return false;
			}


			lowest_a = a / gcd;
			lowest_b = b / gcd;
			return true;
		}

		public static int GCD(int a, int b){
			return CalculateGCD (a, b);
		}

		private static int CalculateGCD(int a, int b){

			while(a != 0 && b != 0){
				if (a > b) {
					a = a - b;
				} else {
					b = b - a;
				}
			}

			if (a == 0) {
				return b;
			} else {
				return a;
			}
		}

	}
}
