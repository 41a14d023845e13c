using System;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public static partial class ThemeExtension
    {
        /// <summary>
        /// Gives every area of the survey that has no task a new one, with an instance id unique in the survey.
        /// </summary>
        public static void EnsureRegionSurvey(ThemeRegionSurvey survey)
        {
            var day = GetRegionSurveyDay();
            foreach (var area in survey.GetSurveyAreas())
            {
                if (!survey.SurveyTasks.ContainsKey(area.Id))
                    survey.SurveyTasks[area.Id] = survey.GenerateSurveyTask(area.Id, ++survey.SurveyInstanceId, day);
            }
        }

        /// <summary>
        /// The refresh record of a day, created on first use.
        /// </summary>
        public static RegionSurveyRefresh GetSurveyRefresh(this ThemeRegionSurvey survey, int day)
        {
            if (!survey.SurveyRefreshes.TryGetValue(day, out var refresh))
                survey.SurveyRefreshes[day] = refresh = new RegionSurveyRefresh { Day = day };
            return refresh;
        }

        public static IEnumerable<RegionSurveyTaskData> GetSurveyTasks(this ThemeRegionSurvey survey)
        {
            return survey.SurveyTasks.Values;
        }

        /// <summary>
        /// The task of an area, or null.
        /// </summary>
        public static RegionSurveyTaskData GetSurveyTask(this ThemeRegionSurvey survey, int regionId)
        {
            return survey.SurveyTasks.TryGetValue(regionId, out var task) ? task : null;
        }

        /// <summary>
        /// Whether a task of this survey has sent the hero.
        /// </summary>
        public static bool IsSurveyHeroAssigned(this ThemeRegionSurvey survey, long heroIid)
        {
            return survey.SurveyTasks.Values.Any(x => x.Heroes != null && x.Heroes.Contains(heroIid));
        }

        /// <summary>
        /// Whether a task of this survey has sent the shape.
        /// </summary>
        public static bool IsSurveyShapeAssigned(this ThemeRegionSurvey survey, int shape)
        {
            return survey.SurveyTasks.Values.Any(x => x.Heroes != null && x.Shape == shape);
        }

        /// <summary>
        /// Clears the codes kept per task (in the task progress store) up to maxTaskId.
        /// </summary>
        public static void ClearCode(this ThemeLuckyCode self, int maxTaskId)
        {
            Theme.TaskProgValue.Clear(self, maxTaskId);
        }
    }
}
