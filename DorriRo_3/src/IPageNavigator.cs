/*
 * Declares what a page does on enter, after entering, on leave with a direction, and on key
 * presses.
 */
namespace DorriRo_3 {
	public interface IPageNavigator {
		bool Enter();
		void Entered();
		bool Leave(bool next = true);
		bool HandleKeyPressed(System.Windows.Input.Key key);
	}
}
