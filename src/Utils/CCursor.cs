/*
 * Swaps a control's cursor for the life of a using block. The constructor saves the current cursor
 * and sets the new one, and Dispose puts the saved one back. CWaitCursor always uses the wait
 * cursor.
 */
using System.Windows.Forms;

namespace SeldaVio.MEX.Utils
{
    internal class CCursor : System.IDisposable
    {
        private readonly Control m_control;

        private readonly Cursor m_saved = null;

        public CCursor(Control p_control, Cursor p_newCursor)
        {
            m_control = p_control;
            m_saved = p_control.Cursor;
            p_control.Cursor = p_newCursor;
        }

        public void Dispose()
        {
            m_control.Cursor = m_saved;
        }
    }

    internal class CWaitCursor : CCursor
    {
        public  CWaitCursor(Control p_control):base(p_control, Cursors.WaitCursor)
        {
            
        }
        
    }
}
