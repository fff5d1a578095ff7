namespace ECOPES.Entity
{
    /// <summary>
    /// Text is generated to 大藍校園調適計劃評估工具（英文版）
    /// </summary>
    public class RubricFormattedText
    {
        public int id { get; set; }
        public FontWeightEnum fontWeight { get; set; } = FontWeightEnum.NORMAL;
        public int areaOfConcernId { get; set; }
        public int executiveSkillId { get; set; }
        public int questionNumber { get; set; }
        /// <summary>
        /// This is derived, not stored, so changing any of the three parts changes the key.
        /// </summary>
        public int questionId => GetQuestionId(areaOfConcernId, executiveSkillId, questionNumber);
        public int ratingNumber { get; set; }
        public int languageNumber { get; set; }
        public string text { get; set; }

        /// <summary>
        /// get the True key of formatted text
        /// </summary>
        /// <param name="areaOfConcernId"></param>
        /// <param name="executiveSkillId"></param>
        /// <param name="questionNumber"></param>
        /// <returns></returns>
        public static int GetQuestionId(int areaOfConcernId, int executiveSkillId, int questionNumber)
        {
            // For example, area 2, skill 5, question 3 gives 2053. This holds only while skill
            // stays under 100 and question under 10.
            return areaOfConcernId * 1000 + executiveSkillId * 10 + questionNumber;
        }
    }
}
