namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Statistics a stream can report; the values are the grab status requests of the driver.
    /// </summary>
    public enum StreamInfo
    {
        NumImagesAcquired = 0,
        NumImagesLost = 1,
        NumImagesLostLocked = 2,
        NumImagesLocked = 3,
        NumImagesPending = 4,
        IsGrabActive = 5,
        Timestamp = 6,
        NumTriggersLost = 7,
        IsCameraDetected = 8,
        NumBuffersPending = 10,
        NumBuffersDelivered = 11,
        NumBuffersCorrupt = 12,
        NumBuffersCorruptOnDelivery = 13,
        NumBuffersLost = 14,
        NumBuffersLostLocked = 15,
        NumBuffersAcquired = 16,
        NumBuffersQueued = 17,
        NumBuffersAnnounced = 18,
        NumBuffersInIncompleteList = 19,
        NumPacketsReceived = 20,
        NumResends = 21,
        NumBuffersLocked = 22
    }
}
