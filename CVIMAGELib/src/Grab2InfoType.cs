/*
 * Selects which value GetGrab2Status writes into its ref double argument; the members run from 0
 * to 6.
 */
namespace CVIMAGELib
{
    public enum Grab2InfoType
    {
        G2STATUS_IMAGES_AQCUIRED = 0,
        G2STATUS_IMAGES_LOST = 1,
        G2STATUS_IMAGES_LOST_LOCKED = 2,
        G2STATUS_IMAGES_LOCKED = 3,
        G2STATUS_IMAGES_PENDIG = 4,
        G2STATUS_GRAB_ACTIVE = 5,
        G2STATUS_TIMESTAMP = 6
    }
}
