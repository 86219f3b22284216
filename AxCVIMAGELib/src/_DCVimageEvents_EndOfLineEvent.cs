namespace AxCVIMAGELib
{
    /// <summary>
    /// Arguments of EndOfLine. A handler sets cancel to stop the scan; the multicaster hands it back
    /// to the control.
    /// </summary>
    public class _DCVimageEvents_EndOfLineEvent
    {
        public int linesToDo;
        public bool cancel;

        public _DCVimageEvents_EndOfLineEvent(int linesToDo, bool cancel)
        {
            this.linesToDo = linesToDo;
            this.cancel = cancel;
        }
    }
}
