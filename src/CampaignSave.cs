/*
 * Holds campaign progress as a serializable record with a format version, the current level,
 * accumulated statistics and a validity flag, and can copy itself field by field.
 */
using System;

namespace SelveRa.EvbeLia
{
    [Serializable]
    public class CampaignSave
    {
        public string FileVersion;
        public int ActualLevel;
        public GeneralSave.GameStatistics Statistics;

        public bool Valid;

        public CampaignSave()
        {
            FileVersion = "0.0.1";
            ActualLevel = 1;
            Statistics = new GeneralSave.GameStatistics();
            Valid = true;
        }

        public CampaignSave GetClone()
        {
            CampaignSave clone = new CampaignSave();

            clone.FileVersion = FileVersion;
            clone.ActualLevel = ActualLevel;
            // GameStatistics is a struct, so this assignment copies the counters and later changes
            // to either save don't affect the other.
            clone.Statistics = Statistics;

            clone.Valid = Valid;

            return clone;
        }
    }

}
