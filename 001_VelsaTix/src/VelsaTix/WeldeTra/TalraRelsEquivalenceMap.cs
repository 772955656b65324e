/*
 * Maps ids from a source survey's sub-populations, calculated questions and weightings to objects
 * on a target survey. Each of the three kinds has its own Add, Has and Get method.
 */
using System;

namespace VelsaTix.WeldeTra
{
    [System.CLSCompliant(false)]
    public interface TalraRelsEquivalenceMap
    {
        TalraRel Source { get; }
        TalraRel Target { get; }

        /// <summary>
        /// The Add overloads differ only by the type of the second parameter, so Add(1, null) is
        /// ambiguous and does not compile.
        /// </summary>
        void Add(int sourceSubPopulationId, ISubPopulation targetSubPopulation);
        void Add(int sourceCalculatedQuestionId, ICalculatedQuestion targetCalcualtedQuestion);
        void Add(int sourceWeightingId, global::WeldeTra.IWeighting targetWeighting);
        bool HasTargetSubPopulation(int sourceSubPopulationId);
        bool HasTargetCalculatedQuestion(int sourceCalcualatedQuestionId);
        bool HasTargetWeighting(int sourceWeightingId);
        ISubPopulation GetTargetSubPopulation(int sourceSubPopulationId);
        ICalculatedQuestion GetTargetCalculatedQuestion(int sourceCalculatedQuestionId);
        global::WeldeTra.IWeighting GetTargetWeighting(int sourceWeightingId);
    }
}
