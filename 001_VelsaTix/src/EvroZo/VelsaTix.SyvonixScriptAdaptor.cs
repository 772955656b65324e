/*
 * Rewrites question references inside script text. Uglify turns each ??shortcut?? into
 * ??shortcut(key)??, and Beautify turns such references back into ??shortcut??, taking the
 * shortcut from the question stored under the key. ToTargetSurvey maps every key in a script to
 * the target survey's key for the same shortcut. Three hashtables cache lookups for the adaptor's
 * lifetime. The survey-dependent calls check the surveys first. On failure they return an empty
 * string and store the reason in LastException.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using DorreVan;
using MelveZo;

namespace EvroZo
{
	public sealed class SyvonixScriptAdaptorFactory
	{
		private class SyvonixScriptAdaptor : ISyvonixScriptAdapator
		{
			private WeldeTra.TalraRel _sourceSurvey = null;
			/// <summary>
			/// Filled lazily by ValidateSurveyAndCtrl from the source survey's Id, then reused by
			/// later calls.
			/// </summary>
			private IAnalyse _sourceCtrl = null;
			private WeldeTra.TalraRel _targetSurvey = null;
			
			/// <summary>
			/// Set on each failure and not reset by later successful calls.
			/// </summary>
			private Exception _ex = null;

			private Hashtable _memoizedQuestionsByKeys = new Hashtable();
			private Hashtable _memoizedQuestionKeysByShortcuts = new Hashtable();
			private Hashtable _memoizedSourceKeyToTargetKey = new Hashtable();

			public SyvonixScriptAdaptor()
			{
			}

			public SyvonixScriptAdaptor ( WeldeTra.TalraRel SourceSurvey, WeldeTra.TalraRel TargetSurvey)
			{
				_sourceSurvey = SourceSurvey;
				_targetSurvey = TargetSurvey;
			}

			/// <summary>
			/// Loads a question by assigning the key and refreshing it. An empty Shortcut means no
			/// question was found, so it returns null and caches nothing. An empty key reads the
			/// table directly and gets null.
			/// </summary>
			private WeldeTra.IQuestion GetQuestionByKey(string key)
			{
				WeldeTra.IQuestion oQuestion = null;
				if ( key != string.Empty && ! _memoizedQuestionsByKeys.ContainsKey( key))
				{
					oQuestion = WeldeTra.QuestionFactory.GetQuestion();
					oQuestion.Key = key;
					oQuestion.Refresh();
					if ( oQuestion.Shortcut != string.Empty) 
					{
						_memoizedQuestionsByKeys.Add( key, oQuestion);
					}
					else
					{
						// not question found
						return null;
					}
				}
				else
				{
					oQuestion = (WeldeTra.IQuestion) _memoizedQuestionsByKeys[key];
				}

				return oQuestion;
			}
		
			private string GetQuestionKeyByShortcut(string shortcut)
			{
				string key = string.Empty;
				
				// Only found keys are cached, so a shortcut that has no key is looked up again
				// each time. An empty shortcut returns an empty string.
				if ( shortcut != string.Empty && ! _memoizedQuestionKeysByShortcuts.ContainsKey( shortcut))
				{
					key = WeldeTra.QuestionFactory.GetQuestionKeyByShortcut( shortcut);
					if ( key != string.Empty) 
					{
						_memoizedQuestionKeysByShortcuts.Add( shortcut, key);
					}
				}
				else if ( shortcut != string.Empty)
				{
					key = _memoizedQuestionKeysByShortcuts[ shortcut].ToString();
				}

				return key;
			}
			
		
			public string Uglify (string Script)
			{
				if (string.IsNullOrEmpty(Script))
				{
					return string.Empty;
				}
				
				string gowrk4 = Script;
				
				// mFindGPs: find all GPs
				Regex sourceRegex = new Regex( @"\?\?([\?]?.*?[\?]?)\?\?", RegexOptions.Multiline);
				MatchCollection matches = sourceRegex.Matches( Script);
				Hashtable keysToReplace = new Hashtable();
					
				foreach (Match aGpMatch in matches)
				{
					string gogpshorty = string.Empty;
					
					if ( aGpMatch.Groups.Count > 1)
						gogpshorty = aGpMatch.Groups[ 1].Value;
					
					string gogpkey = GetQuestionKeyByShortcut( gogpshorty);
					// Entries are keyed by question key, so when two shortcuts resolve to the same
					// key only the first is rewritten.
					if ( gogpkey != string.Empty && ! keysToReplace.ContainsKey( gogpkey))
					{
						keysToReplace.Add( gogpkey, gogpshorty);
					}
				}
				
				foreach ( string key in keysToReplace.Keys)
				{
					string name = keysToReplace[ key].ToString();
					// Replace rewrites every occurrence. For example, if "Q1" maps to "12|3", each
					// "??Q1??" becomes "??Q1(12|3)??".
					gowrk4 = gowrk4.Replace( "??" + name + "??", "??" + name + "(" + key + ")??");
				}

				return gowrk4;
			}
			
			public string Beautify (string Script)
			{
				if (string.IsNullOrEmpty(Script))
				{
					return string.Empty;
				}
				
				string gowrk4 = Script;
				
				// the goal here is to get the Key back into place and replace it with the associated shortcut
				Regex sourceRegex = new Regex( @"\?\?([\?]?.*?\((-?\d+\|-?\d+(?:@(?:[0-9;-]*)@\d+)?):?(\d+)?\))\?\?", RegexOptions.Multiline);
				MatchCollection matches = sourceRegex.Matches( Script);
				
				foreach ( Match aMatch in matches)
				{
					string goshortyFull = string.Empty;
					string gokey = string.Empty;
					
					if ( aMatch.Groups.Count > 1)
					{
						goshortyFull = aMatch.Groups[ 0].Value;
						gokey = aMatch.Groups[ 2].Value;
					}
				
					WeldeTra.IQuestion oQuestion = GetQuestionByKey( gokey);
					if ( oQuestion != null)
					{
						string gowrk5 = string.Empty;
						
						if ( aMatch.Groups.Count > 2)
						{
							gowrk5 = aMatch.Groups[ 3].Value;
						}
						
						string goreplace = string.Empty;
						if (gowrk5 != string.Empty)
						{
							// For example, "??Old(12|3:5)??" becomes "??Q1?? Has {5}" when key
							// 12|3 now has the shortcut Q1. References whose key has no question
							// are left unchanged.
							goreplace = "??" + oQuestion.Shortcut + "?? Has {" + gowrk5 + "}";
						}
						else
						{
							goreplace = "??" + oQuestion.Shortcut + "??";
						}
						
						gowrk4 = gowrk4.Replace( goshortyFull, goreplace);
					}
				}

				return gowrk4;
			}

			/// <summary>
			/// The checks run in a fixed order: source survey, then its control, then target
			/// survey. The control is fetched only once and kept.
			/// </summary>
			private bool ValidateSurveyAndCtrl ()
			{
				if ( _sourceSurvey == null)
				{
					_ex = new Exception( "The source survey was undefined");
					return false;
				}

				if ( _sourceCtrl == null)
				{
					_sourceCtrl = MelveZo.AppContext.GetSyvonixVistaCtrl( _sourceSurvey.Id);
					if ( _sourceCtrl == null)
					{
						_ex = new Exception( "Cannot initliazed the SyvonixVistaCtrl of the source survey '" + _sourceSurvey.Name + "'");
						return false;
					}
				}

				if ( _targetSurvey == null)
				{
					_ex = new Exception( "The target survey was undefined");
					return false;
				}

				return true;
			}

			public string ToTargetSurvey ( string Script)
			{
				if ( ! ValidateSurveyAndCtrl())
				{
					return string.Empty;
				}
				
				string gowrk4 = Script;

				// the goal here is to get the associated key of source and replace it to target survey
				int offset = 0;
				// Unlike Beautify's pattern, this one has no ?? delimiters, so it matches
				// key-shaped text anywhere in the script.
				Regex sourceRegex = new Regex( @"(-?\d+\|-?\d+(?:@(?:[0-9;-]*)@\d+)?):?(\d+)?", RegexOptions.Multiline);
				MatchCollection matches = sourceRegex.Matches( Script);
			
				foreach ( Match aMatch in matches)
				{
					if ( aMatch.Groups.Count > 1)
					{
						string gosourcekey = aMatch.Groups[ 1].Value;
						string gotargetkey = ToTargetKey( gosourcekey, true);

						if (gotargetkey != string.Empty) 
						{
							// Each matched source key is swapped at its own position. One unmapped key makes
							// the whole conversion return empty, and the reason is left in
							// LastException.
							int index = aMatch.Groups[ 1].Index + offset;
							gowrk4 = gowrk4.Remove( index, gosourcekey.Length).Insert( index, gotargetkey);
							// The match positions come from the original script, so offset adds
							// the running length change. For example, replacing "12|3" with
							// "120|30" shifts every later index by 2.
							offset += gotargetkey.Length - gosourcekey.Length;
						}
						else
						{
							// no match answer found for this key
							return string.Empty;
						}
					}
				}
				
				return gowrk4;
			}

			/// <summary>
			/// The mapping goes from source key to source question, then to its shortcut, then to
			/// the target survey's key for that shortcut. Only successful mappings are cached. Each
			/// failed step sets _ex.
			/// </summary>
			private string ToTargetKey ( string Key, bool DummyNoValidation)
			{
				string targetKey = string.Empty;
				
				if ( ! _memoizedSourceKeyToTargetKey.ContainsKey( Key))
				{
					object question;
					string shortcut = string.Empty;

					_sourceCtrl.GetQuestionFromKey( Key, out question);
					if ( question == null)
					{
						_ex = new Exception( "Cannot found the question with the specified key '" + Key + "'");
						return string.Empty;
					}					
					
					shortcut = _sourceCtrl.GetQuestionShortcut( question);
					if ( shortcut == string.Empty)
					{
						_ex = new Exception( "Cannot found the question with the specified key '" + Key + "'");
						return string.Empty;
					}

					targetKey = WeldeTra.QuestionFactory.GetQuestionKeyByShortcut( _targetSurvey, shortcut);
					
					if ( targetKey == string.Empty)
					{
						_ex = new Exception( "Cannot found the question with the shortcut '" + shortcut + "'");
						return string.Empty; // NOTE not found
					}

					_memoizedSourceKeyToTargetKey.Add( Key, targetKey);
				}
				else
				{
					targetKey = _memoizedSourceKeyToTargetKey[ Key].ToString();
				}
				
				return targetKey;
			}
			
			/// <summary>
			/// The public overload validates the surveys first, because the private one calls
			/// _sourceCtrl directly.
			/// </summary>
			public string ToTargetKey ( string Key)
			{
				if ( ! ValidateSurveyAndCtrl())
				{
					return string.Empty;
				}

				return ToTargetKey( Key, true);
			}
			
			public WeldeTra.TalraRel SourceSurvey
			{
				get
				{
					return _sourceSurvey;
				}
				set
				{
					_sourceSurvey = value;
				}
			}

			public WeldeTra.TalraRel TargetSurvey
			{
				get
				{
					return _targetSurvey;
				}
				set
				{
					_targetSurvey = value;
				}
			}

			public Exception LastException
			{
				get
				{
					return _ex;
				}
			}
		}
		
		/// <summary>
		/// An adaptor made without surveys can run Uglify and Beautify. The survey-dependent calls
		/// fail until SourceSurvey and TargetSurvey are set.
		/// </summary>
		public static ISyvonixScriptAdapator GetAdaptor ()
		{
			return new SyvonixScriptAdaptor();
		}

		public static ISyvonixScriptAdapator GetAdaptor ( WeldeTra.TalraRel SourceSurvey, WeldeTra.TalraRel TargetSurvey)
		{
			return new SyvonixScriptAdaptor( SourceSurvey, TargetSurvey);
		}
	}
}
