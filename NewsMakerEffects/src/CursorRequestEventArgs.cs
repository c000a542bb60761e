/*
 * Event data holding a WPF Cursor, fixed by the constructor and exposed read-only.
 */
using System;
using System.Windows.Input;

namespace NewsMakerEffects
{
	public class CursorRequestEventArgs : EventArgs
	{
		private Cursor cursor;
		public Cursor Cursor { get { return cursor; } }
		public CursorRequestEventArgs(Cursor c) { this.cursor=c; }
	}
}
