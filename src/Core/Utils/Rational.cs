using System;

namespace Fenrinix.Core.Utils 
{
	
	public struct Rational
	{
		public static readonly Rational Null;
		public readonly int Numerator, Denumerator;
		
		static Rational()
		{
			Null = new Rational(0, 0);
		}

		public Rational(uint numerator, uint denumerator) : this((int)numerator, (int)denumerator)
		{

		}

		public Rational(int numerator, int denumerator)
		{
			Numerator = numerator;
			Denumerator = denumerator;
			// Reduction is skipped when either part is zero, so 0/5 stays 0/5 and is not equal to
			// 0/1.
			if(Numerator != 0 && Denumerator != 0)
			{
				int factor = Euclid(Numerator, Denumerator);
				Numerator /= factor;
				Denumerator /= factor;
			}
		}
		
		public override int GetHashCode()
		{
			return Numerator + Denumerator;
		}
		
		public override bool Equals(Object obj)
		{
			if(!(obj is Rational)) return false;
			return Equals((Rational)obj);
		}
		
		public bool Equals(Rational rational)
		{
			if(Numerator != rational.Numerator || Denumerator != rational.Denumerator) return false;
			return true;
		}
		
		public double ToDouble()
		{
			if(Denumerator == 0) return 0;
			return Math.Round((double)Numerator / (double)Denumerator, 2);
		}
		
		public override String ToString()
		{
			return ToDouble().ToString();
		}
		
		int Euclid(int a, int b)
		{
			if(b != 0) return Euclid(b, a % b);
			return a;
		}

	}
}
