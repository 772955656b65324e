using System.Collections.Generic;

namespace VelsaTix.Survey
{
  public static class QuestionCollectionExtensions
  {
    /// <summary>
    /// Creates an IEnumerable from an IQuestionCollection
    /// </summary>
    /// <param name="collection">The IQuestionCollection to use</param>
    /// <returns>An IEnumerable <see cref="IQuestion"/></returns>
    public static IEnumerable<IQuestion> AsEnumerable(this IQuestionCollection collection)
    {
      // A null collection yields an empty list rather than an exception. Otherwise the result is a
      // copy taken at call time.
      if (collection == null)
        return new List<IQuestion>();

      IList<IQuestion> result = new List<IQuestion>();
      foreach (var question in collection)
        result.Add(question);

      return result;
    }
  }
}
