namespace AxCVIMAGELib
{
    /// <summary>
    /// Arguments of NextPixel. value and cancel are handed back to the control after the handlers
    /// ran, so a handler can change the pixel or stop the scan.
    /// </summary>
    public class _DCVimageEvents_NextPixelEvent
    {
        public int plane;
        public int x;
        public int y;
        public int value;
        public bool cancel;

        public _DCVimageEvents_NextPixelEvent(int plane, int x, int y, int value, bool cancel)
        {
            this.plane = plane;
            this.x = x;
            this.y = y;
            this.value = value;
            this.cancel = cancel;
        }
    }
}
