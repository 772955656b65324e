using System;

namespace WeldeTra {
    /// <summary>
    /// Not CLS-compliant because TalraRel and the other mapped types it exposes are not.
    /// </summary>
    [CLSCompliant(false)]
    public interface TalraRelsEquivalenceMap {
        TalraRel Source {
            get;
        }

        TalraRel Target {
            get;
        }

        /// <summary>
        /// Add the link between a source subpopulation and a target subpopulation
        /// </summary>
        /// <param name="SourceSubPopulationId"></param>
        /// <param name="TargetSubPopulation"></param>
        void Add(int SourceSubPopulationId, ISubPopulation TargetSubPopulation);

        /// <summary>
        /// Add a link between a source calculated question and target calculated question
        /// </summary>
        /// <param name="SourceCalculatedQuestionId"></param>
        /// <param name="TargetCalcualtedQuestion"></param>
        void Add(int SourceCalculatedQuestionId, ICalculatedQuestion TargetCalcualtedQuestion);

        /// <summary>
        /// Add a link between a source weighting and a target weighting
        /// </summary>
        /// <param name="SourceWeightingId"></param>
        /// <param name="TargetWeighting"></param>
        void Add(int SourceWeightingId, IWeighting TargetWeighting);

        /// <summary>
        /// True if theere is a target for this source subpopulation id
        /// </summary>
        /// <param name="SourceSubPopulationId"></param>
        /// <returns></returns>
        bool HasTargetSubPopulation(int SourceSubPopulationId);

        /// <summary>
        /// True if there is a target for this source caculated question id
        /// </summary>
        /// <param name="SourceCalcualatedQuestionId"></param>
        /// <returns></returns>
        bool HasTargetCalculatedQuestion(int SourceCalcualatedQuestionId);

        /// <summary>
        /// True if there is a target weighting for this source weighting
        /// </summary>
        /// <param name="SourceWeightingId"></param>
        /// <returns></returns>
        bool HasTargetWeighting(int SourceWeightingId);

        /// <summary>
        /// Return the target subpopulation for a given source subpopulation
        /// </summary>
        /// <param name="SourceSubPopulationId"></param>
        /// <returns></returns>
        ISubPopulation GetTargetSubPopulation(int SourceSubPopulationId);

        /// <summary>
        /// Return the target calculated question for a given source calculated question
        /// </summary>
        /// <param name="SourceCalculatedQuestionId"></param>
        /// <returns></returns>
        ICalculatedQuestion GetTargetCalculatedQuestion(int SourceCalculatedQuestionId);

        /// <summary>
        /// Return the target weighting for a given source weighting
        /// </summary>
        /// <param name="SourceWeightingId"></param>
        /// <returns></returns>
        IWeighting GetTargetWeighting(int SourceWeightingId);
    }
}
