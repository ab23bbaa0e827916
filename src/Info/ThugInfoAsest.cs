/*
 * Declares an empty class with no fields or methods.
 */
namespace Info {
	public class ThugInfoAsest {
	}
}
