/*
 * Holds two number evaluators as a value pair. Empty has both set to null.
 */
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Evaluators
{
	public struct NumberEvaluatorPair
	{
		public static readonly NumberEvaluatorPair Empty;

		public NumberEvaluator A;
		public NumberEvaluator B;

		static NumberEvaluatorPair()
		{
			Empty = new NumberEvaluatorPair(null, null);
		}

		public NumberEvaluatorPair(NumberEvaluator a, NumberEvaluator b)
		{
			this.A = a;
			this.B = b;
		}
	}
}
