/*
 * The implicit values run from None at 0 through Minute at 4, so None is the default.
 */
namespace  VelsaTix.SyneTro {
	public enum eTaskFrequence {
		None,
		Month,
		Week,
		Day,
        Minute
	}
}
