/*
 * Declares a read-only loop level with an id and a caption, which can be converted to JSON and is
 * IMd5, plus one JSON key name.
 */
using VelsaTix.Core;

namespace VelsaTix.Survey
{
    public static class JSONLoopLevel {
        public const string QuestionInLevel = "questionsInLevel";
    }

    public interface ILoopLevel : IJSONTransformable, IMd5 {
        int Id { get; }
        string Caption { get; }
    }
}
