/*
 * Shows the wait cursor for the life of a using block and restores the default cursor on disposal.
 */
#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace SmartStock
{
	class WaitCursor : IDisposable
	{
		public WaitCursor()
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		#region IDisposable Members

		public void Dispose()
		{
			Cursor.Current = Cursors.Default;
			GC.SuppressFinalize(this);
		}

		~WaitCursor()
		{
			Dispose();
		}
		#endregion
	}
}
