using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using VelsaTix.DranoRo;
using VelsaTix.EvnoTec;
using VelsaTix.Analysis.UserData;
using VelsaTix.WeldeTra;
using VelsaTix.LorreLio;
using MelveZo;
using WeldeTra;
using LorreLio;
using ICSharpCode.SharpZipLib.Zip;

namespace VelsaTix.TelneNo
{
	/// <summary>
	/// Factory class for objects
	/// </summary>
	public sealed class DbObjectFactory
	{
		/// <summary>
		/// Create a new instance of an IDbObject
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="dbObject"></param>
		/// <returns></returns>
		public static IDbObject CreateNew(string tableName, DbObjectComposite dbObject)
		{
			// Table names are matched exactly and with case; an unknown name returns null instead
			// of throwing, so callers must check the result.
			switch (tableName)
			{
				case "AV_Companies":
					return new Company(dbObject);
				case "AV_Groups":
					return new Group(dbObject);
				case "AV_Users":
					return new User(dbObject);
				case "AV_Surveys":
					// Only the survey case passes an extra flag to its factory; the other tables
					// give just the composite.
					return SurveyFactory.GetSurvey(dbObject, true);
				case "AV_Rights":
					return new Right(dbObject);
				case "AV_Language":
					return LanguageFactory.GetLanguage(dbObject);
				case "AV_ChartTemplates":
					return ChartTemplateFactory.GetChartTemplate(dbObject);
				case "AV_Survey_Weightings":
					return WeightingFactory.GetWeighting(dbObject);
				case "AV_Survey_SubPopulations":
					return SubPopulationFactory.GetSubPopulation(dbObject);
				case "AV_Survey_Variables":
					return CalculatedQuestionFactory.GetCalculatedQuestion(dbObject);
				case "AV_TabStyles":
					return TabStyleFactory.GetTabStyle(dbObject);
				case "AV_Folders":
					return PortfolioFactory.GetPortfolio(dbObject);
			}
			
			return null;
		}

		#region Static methods to get fields

		/// <summary>
		/// Return an empty DbFieldCollection
		/// </summary>
		/// <returns></returns>
		public static IDbFieldCollection GetDbFieldCollection()
		{
			return new DbFieldCollection();
		}

		/// <summary>
		/// Create a DbFieldCollection from a table schema
		/// </summary>
		/// <param name="tableSchema"></param>
		/// <returns></returns>
		public static IDbFieldCollection GetDbFieldCollection(DataTable tableSchema)
		{
			return new DbFieldCollection(tableSchema);
		}

		/// <summary>
		/// Create a DbFieldCollection from a table schema and a record set
		/// </summary>
		/// <param name="tableSchema"></param>
		/// <param name="record"></param>
		/// <returns></returns>
		public static IDbFieldCollection GetDbFieldCollection(DataTable tableSchema, IDataReader record)
		{
			return new DbFieldCollection(tableSchema, record);
		}

		/// <summary>
		/// Create a DbField
		/// </summary>
		/// <returns></returns>
		public static IDbField GetDbField()
		{
			return new DbField();
		}

		/// <summary>
		/// Create a DbField with some values
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static IDbField GetDbField(string name, eFieldType type, object value)
		{
			return new DbField(name, type, value);
		}
		#endregion

		/// <summary>
		/// Enum to define the field type
		/// </summary>
		public enum eFieldType
		{
			Number,
			Text
		}

		#region Internal classe for fields

        /// <summary>
        /// All the field of DataTable
        /// </summary>
        [Serializable]
		private class DbFieldCollection : IDbFieldCollection, ICloneable<IDbFieldCollection>
		{
			/// <summary>
			/// Array for the various fields
			/// </summary>
			private HashList _mArrFields;

			/// <summary>
			/// Constructor
			/// </summary>
			public DbFieldCollection()
			{
				// initialize the array
				_mArrFields = new HashList();
			}
			/// <summary>
			/// Constructor from a table schema
			/// </summary>
			/// <param name="tableSchema"></param>
			public DbFieldCollection(DataTable tableSchema)
			{
				Init(tableSchema, null);
			}
			/// <summary>
			/// Constructor from a table schema and a record set
			/// </summary>
			/// <param name="tableSchema"></param>
			/// <param name="record"></param>
			public DbFieldCollection(DataTable tableSchema, IDataReader record)
			{
				Init(tableSchema, record);
			}
			/// <summary>
			/// Initialization regarding a table schema and a record set
			/// </summary>
			/// <param name="tableSchema"></param>
			/// <param name="record"></param>
			private void Init(DataTable tableSchema, IDataReader record)
			{
				// initialize the array
				_mArrFields = new HashList();

				// run thru all the fields of the schema
				for (int i = 0; i < tableSchema.Rows.Count; i++)
				{
					// get field name
					string fieldName = ((string)tableSchema.Rows[i].ItemArray[tableSchema.Rows[i].Table.Columns["COLUMN_NAME"].Ordinal]).ToUpper();

					// get field type
					int fieldType = (int) tableSchema.Rows[i].ItemArray[tableSchema.Rows[i].Table.Columns["DATA_TYPE"].Ordinal];
					eFieldType typ = eFieldType.Number;
					// Only the schema type code 130 maps to Text; every other type code, including
					// dates and booleans, is treated as Number, so its default is 0 and its query
					// value is formatted as a number.
					if (fieldType == 130)
					{
						typ = eFieldType.Text;
					}

					// Get the default value
					object defaultValue;
					if (typ == eFieldType.Number)
                        defaultValue = 0;
					else
						defaultValue = string.Empty;

					// get value if coming from a datareader
					if (record != null)
						defaultValue = record[fieldName];

					// Add a field to the list
					Add(new DbField(fieldName, typ, defaultValue));
				}
			}

			#region IDbFieldCollection Membres

			/// <summary>
			/// Indexer with an index
			/// </summary>
			public IDbField this[int index]
			{
				get
				{
					return (IDbField) _mArrFields[index];
				}
				set
				{
					_mArrFields[index] = value;
				}
			}

			/// <summary>
			/// Indexer with a key
			/// </summary>
			public IDbField this[string key]
			{
				get
				{
					// Lookups are upper-cased to match the keys written by Add, so callers may use
					// any case.
					string fldName = key.ToUpper();
					return (IDbField) _mArrFields[fldName];
				}
				set
				{
					string fldName = key.ToUpper();
					_mArrFields[fldName] = value;
				}
			}
			/// <summary>
			/// Gets the number of fields in the collection
			/// </summary>
			public int Count
			{
				get
				{
					return _mArrFields.Count;
				}
			}

			/// <summary>
			/// Add a field to the collection
			/// </summary>
			/// <param name="field"></param>
			public void Add(IDbField field)
			{
				// Keys are stored upper-cased, so names that differ only in case map to the same
				// field and the last one added replaces the earlier one.
				if (_mArrFields.ContainsKey(field.Name.ToUpper()))
					_mArrFields[field.Name.ToUpper()] = field;
				else
					_mArrFields.Add(field.Name.ToUpper(), field);
			}

			/// <summary>
			/// Determine if the current collection contains a field with the given name
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			public bool ContainsField(string name)
			{
				string itemKey = name.ToUpper();
				return _mArrFields.ContainsKey(itemKey);
			}
			/// <summary>
			/// Clear the collection
			/// </summary>
			public void Clear()
			{
				_mArrFields.Clear();
			}
			#endregion

			#region ICloneable<IDbFieldCollection> Members

			/// <summary>
			/// Clone the current instance
			/// </summary>
			/// <returns></returns>
			public IDbFieldCollection Clone()
			{
				IDbFieldCollection f = new DbFieldCollection();

				// Fields are copied in index order, so the clone keeps the same field order as
				// this collection.
				for (int fieldIndex = 0; fieldIndex < this._mArrFields.Count; fieldIndex++)
				{
					// Each field is cloned, but the field clone copies the Value reference, so a
					// mutable value object stays shared between the two collections.
					f.Add(this[fieldIndex].Clone());
				}

				return f;
			}

			#endregion
		}

		/// <summary>
		/// A DataBase field
		/// </summary>
		[Serializable]
		private class DbField : IDbField, ICloneable<IDbField>
		{
			const string BooleanType = "Boolean";
			const string TrueAsString = "-1";
			const string FalseAsString = "0";

			/// <summary>
			/// Constructor
			/// </summary>
			public DbField()
			{
				IsAutoIncrement = false;
				Value = null;
				Type = eFieldType.Number;
				Name = string.Empty;
			}
			/// <summary>
			/// Constructor with name, type and value
			/// </summary>
			/// <param name="name"></param>
			/// <param name="type"></param>
			/// <param name="value"></param>
			public DbField(string name, eFieldType type, object value)
			{
				IsAutoIncrement = false;
				Name = name;
				Type = type;
				Value = value;
			}

			#region IDbField Members

			/// <summary>
			/// Gets/sets the field name
			/// </summary>
			public string Name { get; set; }
			/// <summary>
			/// Get/sets the field type
			/// </summary>
			public eFieldType Type { get; set; }
			/// <summary>
			/// Gets/sets the field value
			/// </summary>
			public object Value { get; set; }
			/// <summary>
			/// Gets/sets the field value as an int
			/// </summary>
			public int ValueAsInt
			{
				get 
				{
					// The getters below read Value through Converter; ValueAsDouble and
					// ValueAsString call ToString first, so they require a non-null Value.
					return Converter.ToInt(Value);
				}
				set
				{
					this.Value = value;
				}
			}
			/// <summary>
			/// Gets/sets the field value as a double
			/// </summary>
			public double ValueAsDouble
			{
				get
				{
					return Converter.ToDouble(Value.ToString());
				}
				set
				{
					this.Value = value;
				}
			}
			/// <summary>
			/// Gets/sets the field value as a string
			/// </summary>
			public string ValueAsString
			{
				get
				{
					return Value.ToString();
				}
				set
				{
					this.Value = value;
				}
			}
			/// <summary>
			/// Gets/sets  the field value as a boolean
			/// </summary>
			public bool ValueAsBool
			{
				get
				{
					return Converter.ToBoolean(Value);
				}
				set
				{
					this.Value = value;
				}
			}
			/// <summary>
			/// Gets/sets whether the field is auto-incremented
			/// </summary>
			public bool IsAutoIncrement { get; set; }
			/// <summary>
			/// Get the field value formated for a query (ie: put a ' at the beginning and at the end for a string
			/// </summary>
			public string GetValueForQuery()
			{
				// Value must not be null here; the ToString call runs before the type is checked,
				// for Text and Number alike.
				string fieldvalue = Value.ToString();

				switch (Type)
				{
					case eFieldType.Text:
						// Format the string
						fieldvalue = Query.FormatString(fieldvalue);

						fieldvalue = "'" + fieldvalue + "'";
						break;
					case eFieldType.Number:
						// Boolean values are stored in Number fields and written as -1 for true
						// and 0 for false, so they must be caught before the numeric conversion
						// below.
						if (Value.GetType().Name == BooleanType)
						{
							bool boolValue = Converter.ToBoolean(Value);
							if (boolValue)
							{
								fieldvalue = TrueAsString;
							}
							else
							{
								fieldvalue = FalseAsString;
							}
							break;
						}

						// An empty value in a Number field is written as 0 rather than as an empty
						// token, so the query text never gets a missing operand.
						if (fieldvalue == "")
							fieldvalue = "0";

						double d = Converter.ToDouble(fieldvalue);
						// The number is written with the invariant culture so the decimal
						// separator is a point whatever the server culture; for example 3.5 gives
						// "3.5", not "3,5".
						return d.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
					default:
						break;
				}
				return fieldvalue;
			}

			#endregion

			#region ICloneable<IDbField> Members

			/// <summary>
			/// Clone the field
			/// </summary>
			/// <returns></returns>
			public IDbField Clone()
			{
				// Value is copied by reference, so the clone shares the same value object as this
				// field.
				IDbField f = new DbField();

				f.Name = Name;
				f.Type = Type;
				f.Value = Value;
				f.IsAutoIncrement = IsAutoIncrement;

				return f;
			}

			#endregion
		}

		#endregion
	}
}
