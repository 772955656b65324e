/*
 * Converts survey routing scripts between a readable form that names questions by shortcut and a
 * stored form that embeds each question's key, and remaps keys from one survey to another. The
 * private adaptor looks questions up through QuestionFactory and the control of its context. It
 * memoizes shortcut-to-key, key-to-question and source-to-target key lookups in per-instance
 * hashtables, so each GetAdaptor call starts with empty caches. Uglify adds keys and Beautify
 * strips them back to shortcuts. ToTargetSurvey and ToTargetKey need a target context, set through
 * the two-argument factory or the TargetContext setter, before they can succeed.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using VelsaTix.Core;
using Converter = MelveZo.Converter;

namespace VelsaTix.Survey.Scripting
{
  public static class SyvonixScriptAdaptorFactory
  {
    public static ISyvonixScriptAdapator GetAdaptor(IContext context)
    {
      return new SyvonixScriptAdaptor(context);
    }
    public static ISyvonixScriptAdapator GetAdaptor(IContext context, IContext targetContext)
    {
      return new SyvonixScriptAdaptor(context, targetContext);
    }

    private class SyvonixScriptAdaptor : ISyvonixScriptAdapator
    {
      private readonly IContext _context;
      // We need to memoize the question object due to performance issue, while retrieving this object from the .dll
      private readonly Hashtable _memoizedQuestionsByKeys;
      // Idem, we memoize the question key obtained from shortcuts for performance issue 
      private readonly Hashtable _memoizedQuestionKeysByShortcuts;
      // Idem, we memoize the question key obtained for target questions
      private readonly Hashtable _memoizedSourceKeyToTargetKey;
      public SyvonixScriptAdaptor(IContext context)
      {
        _context = context;
        _memoizedQuestionsByKeys = new Hashtable();
        _memoizedQuestionKeysByShortcuts = new Hashtable();
        _memoizedSourceKeyToTargetKey = new Hashtable();
      }

      public SyvonixScriptAdaptor(IContext context, IContext targetContext)
      {
        _context = context;
        TargetContext = targetContext;
        _memoizedQuestionsByKeys = new Hashtable();
        _memoizedQuestionKeysByShortcuts = new Hashtable();
        _memoizedSourceKeyToTargetKey = new Hashtable();
      }

      /// <summary>
      /// Returns the cached question for a key, or builds and refreshes one. A question whose
      /// shortcut comes back empty is neither cached nor returned, so it is looked up again on
      /// every call. An empty key falls to the else branch, where the Hashtable indexer yields null
      /// for a missing entry.
      /// </summary>
      private IQuestion GetQuestionByKey(string key)
      {
        IQuestion question;
        if (key != string.Empty && !_memoizedQuestionsByKeys.ContainsKey(key))
        {
          question = QuestionFactory.GetQuestion(_context);
          question.Key = key;
          question.Refresh(false);
          // If we don't have any shortcut for the question; then this question might be a simple question (and besides that will throw an exception if we use it)
          if (question.Shortcut != string.Empty)
          {
            _memoizedQuestionsByKeys.Add(key, question);
          }
          else
          {
            return null;
          }
        }
        else
        {
          question = (IQuestion)_memoizedQuestionsByKeys[key];
        }
        return question;
      }

      /// <summary>
      /// Returns an empty string for an empty or unknown shortcut. Only successful lookups are
      /// cached, so an unknown shortcut is queried again each time.
      /// </summary>
      private string GetQuestionKeyByShortcut(string shortcut)
      {
        string key = string.Empty;
        if (shortcut != string.Empty && !_memoizedQuestionKeysByShortcuts.ContainsKey(shortcut))
        {
          key = QuestionFactory.GetQuestionKeyByShortcut(_context, shortcut);
          if (key != string.Empty)
          {
            _memoizedQuestionKeysByShortcuts.Add(shortcut, key);
          }
        }
        else if (shortcut != string.Empty)
        {
          key = _memoizedQuestionKeysByShortcuts[shortcut].ToString();
        }
        return key;
      }

      public IContext TargetContext
      {
        get;
        set;
      }
      public string Uglify(string script)
      {
        if (string.IsNullOrEmpty(script))
          return string.Empty;

        // Alternatives are tried left to right. Quoted strings, numbers and .member names match
        // first and are returned unchanged, so words inside strings or after a dot are never
        // looked up. Group 2 catches ??x?? or ^x^ delimited shortcuts, and group 8 catches bare
        // words.
        Regex regex = new Regex(@"(?:(""(?:[^""\\]|\\.)*"")|((\?\?|\^)([\?]?.+?)(\3))|(\b\d+\b)|([.]\w+)|(@?\w+))");
        string transformedScript = regex.Replace(script, delegate(Match match)
        {
          if (match.Groups[2].Success && match.Groups[3].Success && match.Groups[5].Success && match.Groups[4].Success)
          {
            string surrounder = match.Groups[3].Value;
            string shortcut = match.Groups[4].Value;
            var key = GetQuestionKeyByShortcut(shortcut);
            if (key == string.Empty)
            {
              return match.Value;
            }

            // With a lookup result K, ^Q1^ becomes ^Q1(K)^ and ??Q1?? becomes ??Q1(K)??, while an
            // unknown shortcut leaves the match as it was.
            return surrounder + shortcut + "(" + key + ")" + surrounder;
          }

          if (match.Groups[8].Success)
          {
            String shortcut = match.Groups[8].Value;
            var key = GetQuestionKeyByShortcut(shortcut);
            if (key == string.Empty)
            {
              return match.Value;
            }

            // A bare word such as Q1 is always rewritten with ^ delimiters, giving ^Q1(K)^, which
            // Beautify turns back into plain Q1 when the shortcut is alphanumeric.
            return "^" + shortcut + "(" + key + ")" + "^";
          }

          return match.Value;
        });
        return transformedScript;

      }

      public string Beautify(string script)
      {

        if (string.IsNullOrEmpty(script))
          return string.Empty;

        string beautifiedScript = script;
        // Group 1 is the delimiter and group 5 must repeat it. Group 3 is the embedded key, and
        // group 4 is the optional number after a colon, read as a response index.
        Regex regex = new Regex("(\\?\\?|\\^)([\\?]?.*?\\((-?\\d+\\|-?\\d+(?:@(?:[0-9;-]*)@\\d+)?):?(\\d+)?\\))(\\1)", RegexOptions.Multiline);

        MatchCollection matchs = regex.Matches(script);
        foreach (Match match in matchs)
        {
          string fullMatch = string.Empty;
          string key = string.Empty;
          if (match.Groups.Count > 1)
          {
            fullMatch = match.Groups[0].Value;
            key = match.Groups[3].Value;
          }
          IQuestion question = GetQuestionByKey(key);
          // Skip the unknown question, and go directly the next one
          if (question == null)
          {
            continue;
          }

          string conditionalExpression = string.Empty;
          if (match.Groups.Count > 2)
          {
            conditionalExpression = match.Groups[4].Value;
          }
          string firstCharForReplacement = match.Groups[1].Value;  // Could be ^ (for named question or previous question) ?? (for current question) or ??? (for hidden named question)

          string shortcutForReplacement = firstCharForReplacement + question.Shortcut + firstCharForReplacement;  // Could have shortcuts
          // A ^ reference whose shortcut has only letters, digits, @ or _ is written bare, while
          // other shortcuts keep their delimiters.
          if (firstCharForReplacement == "^")
          {
            Regex alphaNum = new Regex("^[@a-z0-9_]+$", RegexOptions.IgnoreCase);
            if (alphaNum.IsMatch(question.Shortcut))
            {
              shortcutForReplacement = question.Shortcut;
            }
          }
          string replacement;
          if (conditionalExpression != string.Empty)
          {
            if (firstCharForReplacement == "^")
            {
              // The response index is 1-based. For ^Q1(K:2)^ with a second response whose entry
              // code is E, the condition becomes "E" and the result is Q1 Has {"E"}. An index
              // above the response count keeps the raw number.
              var responseIndex = Converter.ToInt(conditionalExpression);
              if (responseIndex <= question.Responses.Count)
              {
                conditionalExpression = "\"" + question.Responses[responseIndex - 1].EntryCode + "\"";
              }
            }
            replacement = shortcutForReplacement + " Has {" + conditionalExpression + "}";
          }
          else
          {
            replacement = shortcutForReplacement;
          }

          // String.Replace rewrites every identical occurrence at once, so a repeated reference is
          // handled by its first match and later matches find nothing left to replace.
          beautifiedScript = beautifiedScript.Replace(fullMatch, replacement);

        }
        return beautifiedScript;

      }

      /// <summary>
      /// Both the source and the target context must be complete. On failure LastException says
      /// which one, and the public callers return an empty string.
      /// </summary>
      private bool ValidateSurveyAndCtrl()
      {
        if (_context == null || _context.Survey == null || _context.SyvonixVistaCtrl == null)
        {
          LastException = new Exception("One of the context, survey or askiavistactrl is null");
          return false;
        }
        if (TargetContext == null || TargetContext.Survey == null || TargetContext.SyvonixVistaCtrl == null)
        {
          LastException = new Exception("One of the target context, target survey or target askiavistactrl is null");
          return false;
        }
        return true;
      }
      public string ToTargetSurvey(string script)
      {
        if (!ValidateSurveyAndCtrl())
        {
          return string.Empty;
        }
        string resultScript = script;
        // Match indexes refer to the original script, so offset accumulates the length change of
        // earlier replacements. Replacing a 5-character key with a 7-character one shifts every
        // later position by 2.
        int offset = 0;
        // Each source key is replaced only at the position where it was matched.
        Regex regex = new Regex(@"(-?\d+\|-?\d+(?:@(?:[0-9;-]*)@\d+)?):?(\d+)?", RegexOptions.Multiline);

        MatchCollection matchs = regex.Matches(script);
        foreach (Match match in matchs)
        {
          if (match.Groups.Count <= 1)
          {
            continue;
          }
          string key = match.Groups[1].Value;
          var internalKey = ToInternalTargetKey(key);
          // One unmappable key aborts the whole conversion with an empty result, and the reason is
          // left in LastException.
          if (internalKey == string.Empty)
          {
            return string.Empty;
          }
          int position = match.Groups[1].Index + offset;
          resultScript = resultScript.Remove(position, key.Length).Insert(position, internalKey);
          offset += internalKey.Length - key.Length;
        }
        return resultScript;
      }
      /// <summary>
      /// Finds the source key's question in the source control, reads its shortcut, then looks up
      /// the key of the question with the same shortcut in the target survey, so questions are
      /// matched across surveys by shortcut alone. Only successful mappings are memoized.
      /// </summary>
      private string ToInternalTargetKey(string key)
      {
        string targetKey;
        if (!_memoizedSourceKeyToTargetKey.ContainsKey(key))
        {
          object objQuestion;
          _context.SyvonixVistaCtrl.GetQuestionFromKey(key, out objQuestion);
          if (objQuestion == null)
          {
            LastException = new Exception("Cannot found the question with the specified key '" + key + "'");
            return string.Empty;
          }
          string shortcut = _context.SyvonixVistaCtrl.GetQuestionShortcut(objQuestion);
          if (shortcut == string.Empty)
          {
            LastException = new Exception("Cannot found the question with the specified key '" + key + "'");
            return string.Empty;
          }
          targetKey = QuestionFactory.GetQuestionKeyByShortcut(TargetContext, shortcut);
          if (targetKey == string.Empty)
          {
            LastException = new Exception("Cannot found the question with the shortcut '" + shortcut + "'");
            return string.Empty;
          }
          _memoizedSourceKeyToTargetKey.Add(key, targetKey);
        }
        else
        {
          targetKey = _memoizedSourceKeyToTargetKey[key].ToString();
        }
        return targetKey;
      }
      public string ToTargetKey(string key)
      {
        return !ValidateSurveyAndCtrl() ? string.Empty : ToInternalTargetKey(key);
      }


      /// <summary>
      /// Set only by the target-conversion methods on failure and never cleared by a success, so it
      /// may describe an earlier call.
      /// </summary>
      public Exception LastException
      {
        get;
        private set;
      }
      
    }
  }
}
