using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VelsaTix.Core;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
  /// <summary>
  /// <para>Indicate questions structure and cache management</para>
  /// </summary>
  public static class SurveyStructure
  {
    /// <summary>
    /// <para>Constant key attached to cache and containing children -&gt; parent relation ships</para>
    /// </summary>
    public const string ParentDictionaryKey = "parents-dictionary";
    /// <summary>
    /// <para>Constant key attached to cache and containing the json questionnaire structure</para>
    /// </summary>
    public const string JSONQuestionsDictionaryKey = "survey-structure";
    /// <summary>
    /// Builds the cache key for an entry; with settings, the settings hash is appended so each
    /// settings combination gets its own entry, e.g. "survey-structure-&lt;hash&gt;". Without
    /// settings the bare name is the key.
    /// </summary>
    public static string GetCacheKey(string what, TalraRelSettings surveySettings = null)
    {
      return surveySettings == null ? what : what + "-" + surveySettings.GetCacheHash();
    }
    /// <summary>
    /// <para>Return the questionnaire as a json structure</para>
    /// </summary>
    /// <param name="context"></param>
    /// <param name="languageId"></param>
    /// <param name="jsonSettings"></param>
    /// <returns></returns>
    public static string GetJSONQuestionnaire(IContext context, int languageId, JSONQuestionSettings jsonSettings)
    {
      if (
        context == null ||
        context.Survey == null ||
        context.SyvonixVistaCtrl == null ||
        context.SurveySettings == null
        )
      {
        VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Context or SyvonixVistaCtrl in context is null",
          "In SurveyStructure.GetJSONQuestionnaire(), the context or the askiavistactrl in the context is null",
          System.Diagnostics.EventLogEntryType.Error));
        return "";
      }
      // A language id of zero or less keeps the language already set on the survey settings. A
      // positive id is written into them before the cache key is built, so it becomes part of the
      // hash.
      if (languageId > 0)
        context.SurveySettings.LanguageId = languageId;
      string dataKey = GetCacheKey(JSONQuestionsDictionaryKey, context.SurveySettings);

      // Only a non-expired, non-empty cached JSON is reused; an empty cached value falls through
      // and triggers a rebuild.
      if (!DbCache.IsExpired(context, dataKey, true))
      {
        var result = DbCache.Retrieve(dataKey, context.Survey.Id);
        if (!string.IsNullOrEmpty(result))
        {
          return result;
        }
      }
      // Clear the parent dictionary as we need to rebuild it
      if (context.Package != null && context.Package.ParentKeys != null)
      {
        context.Package.ParentKeys.Clear();
      }

      // The hierarchical form is built here (flat = false), so sub questions are nested in their
      // parent's SubQuestions.
      IQuestionCollection questionnaire = GetQuestionsBranch(context, false);
      var json = questionnaire.ToJSON(jsonSettings);
      // The parent dictionary is filled as a side effect of GetQuestionsBranch, so it must be
      // saved after the branch is built.
      DbCache.Save(dataKey, json, context.Survey.Id, 0, -2);
      if (context.Package != null && context.Package.ParentKeys != null)
      {
        // The parent dictionary key takes no settings hash, so every language and settings
        // combination shares one parent entry for the survey.
        var parentCacheKey = GetCacheKey(ParentDictionaryKey);
        var parentsStr = JSON.JsonEncode(context.Package.ParentKeys);
        if (!string.IsNullOrEmpty(parentsStr))
        {
          DbCache.Save(parentCacheKey, parentsStr, context.Survey.Id, 0, -2);
        }
      }
      return json;
    }
    /// <summary>
    /// <para>Return the questionnaire structure as a collection, as the SyvonixVista control sort the question (all sub question are behind its quesiton parent)</para>
    /// </summary>
    /// <param name="context"></param>
    /// <param name="languageId"></param>
    /// <returns></returns>
    public static IQuestionCollection GetQuestionnaire(IContext context, int languageId)
    {
      if (
        context == null ||
        context.Survey == null ||
        context.SyvonixVistaCtrl == null ||
        context.SurveySettings == null)
      {
        VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Context or SyvonixVistaCtrl in context is null",
          "In SurveyStructure.GetQuestionnaire(), the context or the askiavistactrl in the context is null",
          System.Diagnostics.EventLogEntryType.Error));
        return null;
      }
      if (languageId > 0)
        context.SurveySettings.LanguageId = languageId;
      // Clear the parent dictionary as we need to rebuild it
      if (context.Package != null && context.Package.ParentKeys != null)
      {
        context.Package.ParentKeys.Clear();
      }

      IQuestionCollection collection = GetQuestionsBranch(context, true);
      if (context.Package != null && context.Package.ParentKeys != null)
      {
        var parentCacheKey = GetCacheKey(ParentDictionaryKey);
        var parentsStr = JSON.JsonEncode(context.Package.ParentKeys);
        if (!string.IsNullOrEmpty(parentsStr))
        {
          DbCache.Save(parentCacheKey, parentsStr, context.Survey.Id, 0, -2);
        }
      }
      return collection;
    }
    /// <summary>
    /// <para>Return the questionnaire collection, either hierachical (if flat param to false), either flat. In both cases, the indent remains</para>
    /// </summary>
    /// <param name="context"></param>
    /// <param name="flat">flat or hierarchical collection</param>
    /// <returns></returns>
    private static IQuestionCollection GetQuestionsBranch(
      IContext context,
      bool flat = true)
    {
      // The collection is created first so every failure path below returns an empty collection
      // rather than null.
      IQuestionCollection collection = QuestionFactory.GetCollection(context);
      if (
        context == null ||
        context.SyvonixVistaCtrl == null)
      {
        VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Context or SyvonixVistaCtrl in context is null",
          "In SurveyStructure.GetQuestionsBranch(), the context or the askiavistactrl in the context is null",
          System.Diagnostics.EventLogEntryType.Error));
        return collection;
      }
      // Get the question and their indents, and we can fill our collection
      object questionCount;
      object indexes;
      object indents;
      object ids;
      object types;
      try
      {
        context.SyvonixVistaCtrl.GetVisibleQuestionList(out questionCount, out indexes, out ids, out indents, out types);
      }
      catch (Exception e)
      {
        VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, e, "In SurveyStructure.GetQuestionsBranch(), cannot obtain the list of questions"));
        return collection;
      }
      // The control returns parallel arrays: entry i of indexes, indents and types describes the
      // same question, in display order with children after their parent.
      int qCount = (int)questionCount;
      object[] questionIndexes = (object[])indexes;
      object[] questionIndents = (object[])indents;
      object[] questionTypes = (object[])types;

      if (qCount == 0)
      {
        VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "The question count is zero",
          "In SurveyStructure.GetQuestionsBranch(), the question count is zero", System.Diagnostics.EventLogEntryType.Error));
        return collection;
      }

      // Parent id -1 and an empty parent key start the walk at index 0 as top-level questions.
      FillCollection(context, collection, flat, -1, "", qCount, questionIndexes, questionIndents, questionTypes);
      return collection;
    }
    /// <summary>
    /// <para>Recursively fill the collection with the questions</para>
    /// </summary>
    /// <param name="context"></param>
    /// <param name="collection"></param>
    /// <param name="flat"></param>
    /// <param name="parentQuestionId"></param>
    /// <param name="parentQuestionKey"></param>
    /// <param name="questionCount"></param>
    /// <param name="indexes"></param>
    /// <param name="indents"></param>
    /// <param name="types"></param>
    /// <returns></returns>
    private static int FillCollection(
      IContext context,
      IQuestionCollection collection,
      bool flat,
      int parentQuestionId, string parentQuestionKey, int questionCount, IList<object> indexes, IList<object> indents, IList<object> types)
    {
      // Children start right after their parent's index; -1 means the top level, which starts at
      // 0.
      int i = parentQuestionId == -1 ? 0 : parentQuestionId + 1;
      if (i >= questionCount)
      {
        VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Question index out of range",
          "In SurveyStructure.FillCollection(), the question index is out of range", System.Diagnostics.EventLogEntryType.Error));
        return i;
      }

      int firstLevel = (int)indents[i];
      int parentLevel = 0;
      // Loop for all questions within the same indent of the same parent
      while (i < questionCount && (int)indents[i] == firstLevel)
      {
        IQuestion question = QuestionFactory.GetQuestion(context);
        // Assign the internal properties of a question
        int questionId = (int)indexes[i];
        question.Id = questionId;
        question.Indent = (int)indents[i];
        if (!string.IsNullOrEmpty(parentQuestionKey))
        {
          question.ParentQuestionKey = parentQuestionKey;
        }
        object key;
        try
        {
          context.SyvonixVistaCtrl.GetKeyFromQuestion(questionId, out key);
        }
        catch (Exception e)
        {
          VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, e, "In SurveyStructure.FillCollection(), cannot obtain the question from key"));
          return i;
        }
        // Assumes the control set a non-null key; a null key throws here and is not caught.
        question.Key = key.ToString();
        try
        {
          question.Level = context.SyvonixVistaCtrl.GetQuestionLevel(questionId);
        }
        catch (Exception e)
        {
          VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, e, "In SurveyStructure.FillCollection(), cannot obtain the level of question"));
          return i;
        }

        string shortcut;
        string shortCaption;
        string longCaption;
        try
        {
          context.SyvonixVistaCtrl.GetQuestionCaptions(questionId, out shortcut, out longCaption, out shortCaption);
        }
        catch (Exception e)
        {
          VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, e, "In SurveyStructure.FillCollection(), cannot obtain the captions of question"));
          return i;
        }
        // Some question don't have any ShortCaption, replace with the LongCaption
        if (shortCaption == string.Empty)
          shortCaption = longCaption;
        question.Shortcut = shortcut;
        question.ShortCaption = shortCaption;
        question.LongCaption = longCaption;
        question.Type = (eQuestionType)(int)types[i];
        // Only the first parent recorded for a key is kept; a later duplicate key is not added
        // again.
        if (!string.IsNullOrEmpty(parentQuestionKey) && context.Package != null && !context.Package.ParentKeys.ContainsKey(question.Key))
        {
          context.Package.ParentKeys.Add(question.Key, parentQuestionKey);
        }

        int nextIndex = i + 1;
        // Recursively call the function with the deeper indent
        // --> the loop will stop when the current indent changes 
        if (nextIndex < questionCount)
        {
          if ((int)indents[nextIndex] > (int)indents[i])
          {
            // In flat mode children go into the same collection, so they are added before their
            // parent (the parent is added after this call returns). In hierarchical mode they go
            // into the parent's SubQuestions.
            i = FillCollection(context, flat ? collection : question.SubQuestions,
                flat, i, question.Key, questionCount, indexes, indents, types);
          }
        }
        // parentLevel is set here but never read in this method.
        if (parentLevel == 0)
          parentLevel = question.Level;
        // Now that we have a question ....
        bool hidden = context.Package != null && context.Package.IsQuestionHidden(question.Key);
        // Only add the question when it is not hidden
        if (!hidden)
          collection.Add(question);

        i++;
        // Be prepared at the end of the loop
        if (i >= questionCount)
          return i;
        //.. and check for the condition of end of loop
        if ((int)indents[i] < firstLevel)
          return i - 1;
      }
      return i;
    }
  }
}
