/*
 * Five storage file kinds, with Raw at zero and each later member counting up by one, so Live is
 * four.
 */
namespace Nexus
{
    public enum CSVStorageFileTypeEnum
    {
        Raw = 0,
        Event,
        Heat,
        HistoricalHeats,
        Live,
    }
}
