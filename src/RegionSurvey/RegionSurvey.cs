using System;
using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// Survey state of one role: one task per area, the refresh record of each day, the last instance id given.
    /// </summary>
    public partial class ThemeRegionSurvey
    {
        /// <summary>Area id to the area's task.</summary>
        public Dictionary<int, RegionSurveyTaskData> SurveyTasks { get; set; } = new Dictionary<int, RegionSurveyTaskData>();

        /// <summary>Day start time to that day's refresh record.</summary>
        public Dictionary<int, RegionSurveyRefresh> SurveyRefreshes { get; set; } = new Dictionary<int, RegionSurveyRefresh>();

        /// <summary>Last task instance id given in this survey (ids start at 1).</summary>
        public long SurveyInstanceId { get; set; }
    }

    /// <summary>
    /// The task of one area. It waits until Dispatch stores the formation, the send time and the reward.
    /// </summary>
    public partial class RegionSurveyTaskData
    {
        public int RegionId { get; private set; }

        public long InstanceId { get; private set; }

        public int TaskConfigId { get; private set; }

        public int ClueConfigId { get; private set; }

        public int Star { get; private set; }

        /// <summary>Day start time of the day the task was given.</summary>
        public int Day { get; private set; }

        /// <summary>Heroes sent (null until dispatched).</summary>
        public long[] Heroes { get; private set; }

        /// <summary>Shape sent; 0 means none.</summary>
        public int Shape { get; private set; }

        public long SendTime { get; private set; }

        /// <summary>Reward fixed at dispatch (null until dispatched).</summary>
        public RegionSurveyRewardSnapshot Reward { get; private set; }

        /// <summary>A new task waiting for a formation.</summary>
        public static RegionSurveyTaskData CreateReady(int regionId, long instanceId, int taskConfigId, int clueConfigId, int star, int day)
        {
            return new RegionSurveyTaskData
            {
                RegionId = regionId,
                InstanceId = instanceId,
                TaskConfigId = taskConfigId,
                ClueConfigId = clueConfigId,
                Star = star,
                Day = day
            };
        }

        /// <summary>
        /// Throws unless there are four distinct positive hero ids and shape is 0 or more.
        /// </summary>
        public static void ValidateFormation(long[] heroes, int shape)
        {
            if (heroes == null || heroes.Length != 4 || shape < 0 ||
                heroes.Any(x => x <= 0) || heroes.Distinct().Count() != heroes.Length)
                throw new ArgumentException("区域调查阵容无效。", nameof(heroes));
        }

        /// <summary>
        /// Sends the formation at sendTime with the reward priced for it (PreviewRegionSurvey).
        /// </summary>
        public void Dispatch(long[] heroes, int shape, long sendTime, RegionSurveyRewardSnapshot reward)
        {
            Heroes = (long[]) heroes.Clone();
            Shape = shape;
            SendTime = sendTime;
            Reward = reward;
        }

        /// <summary>
        /// Idle until dispatched, then Surveying until the task's Duration has passed, then Ready.
        /// </summary>
        public RegionSurveyTaskState GetState(long now)
        {
            if (Reward == null)
                return RegionSurveyTaskState.Idle;
            var duration = ThemeRegionSurveyTaskConfigCategory.Instance.Get(TaskConfigId).Duration;
            return now >= SendTime + duration ? RegionSurveyTaskState.Ready : RegionSurveyTaskState.Surveying;
        }
    }

    /// <summary>
    /// Reward fixed at dispatch; ItemIds[i] pays FinalAmounts[i].
    /// </summary>
    public partial class RegionSurveyRewardSnapshot
    {
        public int[] ItemIds { get; private set; }

        public long[] FinalAmounts { get; private set; }

        public static RegionSurveyRewardSnapshot Calculate(int[] itemIds, long[] baseAmounts, int[] heroBonuses, int shapeBonus, int clueBonus, int lowerBound, int upperBound, RegionSurveyRoundMode roundMode)
        {
            // The rate is in ten-thousandths (100% + every bonus percent) held within the bounds; amounts round half up.
            long rate = Math.Clamp(10000L + 100L * (heroBonuses.Sum() + shapeBonus + clueBonus), lowerBound, upperBound);
            var amounts = new long[baseAmounts.Length];
            for (var i = 0; i < amounts.Length; i++)
                amounts[i] = checked(baseAmounts[i] * rate + 5000) / 10000;
            return new RegionSurveyRewardSnapshot { ItemIds = (int[]) itemIds.Clone(), FinalAmounts = amounts };
        }
    }

    /// <summary>
    /// Refreshes done on one day.
    /// </summary>
    public partial class RegionSurveyRefresh
    {
        public int Day { get; set; }

        /// <summary>Refreshes done that day; whoever refreshes adds one.</summary>
        public int Count { get; set; }

        /// <summary>
        /// Price of the next refresh of the day.
        /// </summary>
        public int GetPrice(int freeTimes, int[] prices)
        {
            // The first freeTimes refreshes are free; then prices[n] for the n-th paid one, the last price repeating.
            return Count < freeTimes ? 0 : prices[Math.Min(Count - freeTimes, prices.Length - 1)];
        }
    }

    public enum RegionSurveyRoundMode
    {
        /// <summary>Round as the survey's round rule says (half up).</summary>
        UseRoundConfiguration
    }

    public enum RegionSurveyTaskState
    {
        /// <summary>Not dispatched yet.</summary>
        Idle,
        Surveying,
        /// <summary>Duration passed; the reward can be paid.</summary>
        Ready
    }

    /// <summary>
    /// ThemeRegionSurveyBonusConfig.TargetType.
    /// </summary>
    public enum RegionSurveyBonusTarget
    {
        Hero = 1,
        Formation = 2
    }
}
