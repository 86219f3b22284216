namespace AxCVIMAGELib
{
    /// <summary>
    /// Arguments of StartOfLine. A handler sets cancel to stop the scan; the multicaster hands it back
    /// to the control.
    /// </summary>
    public class _DCVimageEvents_StartOfLineEvent
    {
        public int linesToDo;
        public bool cancel;

        public _DCVimageEvents_StartOfLineEvent(int linesToDo, bool cancel)
        {
            this.linesToDo = linesToDo;
            this.cancel = cancel;
        }
    }
}
