/*
 * Builds the field objects that hold a row's values and renders them as SQL literals and XML.
 * GetFieldType reduces column type names from a table schema to three field kinds.
 * DbFieldCollection uses those kinds to give each column a typed default or the reader's value,
 * and it stores fields under upper-cased names so that lookups ignore case. DbField converts its
 * raw Value on demand through the ValueAs properties and formats it per kind for queries and XML,
 * and DeserializeFromXml reads the XML form back. CreateNew separately picks the typed wrapper for
 * a loaded row by comparing its table name with the known tables.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using HashList = MelveZo.HashList;
using Converter = MelveZo.Converter;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Layout;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using Table = VelsaTix.DataAccessLayer.Schemas.Table;

namespace VelsaTix.DataAccessLayer
{
	public static class DbObjectFactory
	{
		/// <summary>
		/// This list is not complete
		/// </summary>
		public enum eFieldType
		{
			/// <summary>
			/// Number
			/// </summary>
			Number = 0,
			/// <summary>
			/// Text
			/// </summary>
			Text = 1,

			/// <summary>
			/// The numeric values are written into the XML type attribute and cast back on load, so
			/// existing members must keep their numbers.
			/// </summary>
			DateTimeOffset = 9
		}

		public static eFieldType GetFieldType(string dataType)
		{
			// Matching ignores case: "NVARCHAR" and "nvarchar" both give Text, "bit" gives Number,
			// and any unlisted name such as "datetime" falls through to Text. A null name throws
			// before the switch is reached.
			switch (dataType.ToLowerInvariant())
			{
				case "ntext":
				case "nvarchar":
					return eFieldType.Text;
				case "float":
				case "int":
                case "smallint":
                case "bit":
					return eFieldType.Number;
				case "datetimeoffset":
				    return eFieldType.DateTimeOffset;
				default:
					return eFieldType.Text;
			}			
		}

		/// <summary>
		/// Tests the table name against each known table in turn and returns the first matching
		/// wrapper around dbObject; a table that is not listed yields null.
		/// </summary>
		public static IDbObject CreateNew(IContext context, ITableSchemaEntity schemaEntity, DbObjectComposite dbObject)
		{
			if (schemaEntity.TableName == Table.Companies.TableName)
			{
				return new Company(context, dbObject);
			}
			if (schemaEntity.TableName == Table.Groups.TableName)
			{
				return GroupFactory.GetGroup(context, dbObject);
			}
			if (schemaEntity.TableName == Table.Users.TableName)
			{
				return UserFactory.GetUser(context, dbObject);
			}
			if (schemaEntity.TableName == Table.Surveys.TableName)
			{
				return SurveyFactory.GetSurvey(context, dbObject, true);
			}
			if (schemaEntity.TableName == Table.Rights.TableName)
			{
				return new Right(context, dbObject);
			}
			if (schemaEntity.TableName == Table.Languages.TableName)
			{
				return LanguageFactory.GetLanguage(context, dbObject);
			}
			if (schemaEntity.TableName == Table.ChartTemplates.TableName)
			{
				return ChartTemplateFactory.GetChartTemplate(context, dbObject);
			}
            if (schemaEntity.TableName == Table.Weightings.TableName)
            {
                return WeightingFactory.GetWeighting(context, dbObject);
            }
            if (schemaEntity.TableName == Table.SubPopulations.TableName)
            {
                return SubPopulationFactory.GetSubPopulation(context, dbObject);
            }
            if (schemaEntity.TableName == Table.CalculatedQuestions.TableName)
            {
                return CalculatedQuestionFactory.GetCalculatedQuestion(context, dbObject);
            }
            if (schemaEntity.TableName == Table.TabStyles.TableName)
            {
                return TabStyleFactory.GetTabStyle(context, dbObject);
            }
            if (schemaEntity.TableName == Table.Portfolios.TableName)
            {
                return PortfolioFactory.GetPortfolio(context, dbObject);
            }
			return null;
		}

		public static IDbFieldCollection GetDbFieldCollection()
		{
			return new DbFieldCollection();
		}

		public static IDbFieldCollection GetDbFieldCollection(Hashtable tableSchema)
		{
			return new DbFieldCollection(tableSchema);
		}

		public static IDbFieldCollection GetDbFieldCollection(Hashtable tableSchema, IDataReader record)
		{
			return new DbFieldCollection(tableSchema, record);
		}

		public static IDbField GetDbField()
		{
			return new DbField();
		}

		public static IDbField GetDbField(string name, eFieldType type, object value)
		{
			return new DbField(name, type, value);
		}

		[Serializable()]
		private class DbFieldCollection : IDbFieldCollection, ICloneable<IDbFieldCollection>, IXmlSerializable
		{
			private HashList _fields;

			public DbFieldCollection()
			{
				_fields = new HashList();
			}

			public DbFieldCollection(Hashtable tableSchema)
			{
				Init(tableSchema);
			}

			public DbFieldCollection(Hashtable tableSchema, IDataReader record)
			{
				Init(tableSchema, record);
			}

			/// <summary>
			/// tableSchema maps column names to their data type names. Each column becomes one
			/// field named in upper case, so the reader lookup and later indexer lookups agree.
			/// </summary>
			private void Init(Hashtable tableSchema, IDataReader record = null)
			{
				_fields = new HashList();

				foreach (string key in tableSchema.Keys)
				{
					string name = key.ToUpperInvariant();

                    //Doing this to avoid simulating default value of a field type via the Query class. So we can only use DbField to contain database value
					object value = 0;
					// Number columns default to 0, DateTimeOffset columns to DateTimeOffset.MinValue
					// and all others to an empty string, so reading a new record never meets a null value.
					if (GetFieldType(tableSchema[key].ToString()) != eFieldType.Number)
					{
						value = string.Empty;
					}
					if (GetFieldType(tableSchema[key].ToString()) == eFieldType.DateTimeOffset)
					{
						value = DateTimeOffset.MinValue;
					}

		            // When there is a record, its current row's value replaces the default; a
		            // database NULL arrives as DBNull.Value and does not fall back to the default.
		            if (record != null)
						value = record[name];

					Add(new DbField(name, GetFieldType(tableSchema[key].ToString()), value));
				}
			}

			[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
			public IDbField this[int index]
			{
				get { return (IDbField)_fields[index]; }
				set { _fields[index] = value; }
			}

			[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
			public IDbField this[string key]
			{
				get
				{
					string fieldName = key.ToUpperInvariant();

                    return (IDbField)_fields[fieldName];
				}
				set
				{
					string fieldName = key.ToUpperInvariant();
					
					_fields[fieldName] = value;
				}
			}

			public int Count
			{
				get { return _fields.Count; }
			}

			/// <summary>
			/// Fields are keyed by upper-cased name, so adding a field whose name differs only in
			/// case from an existing one replaces that field instead of adding a second entry.
			/// </summary>
			public void Add(IDbField field)
			{
				if (_fields.ContainsKey(field.Name.ToUpperInvariant()))
				{
					_fields[field.Name.ToUpperInvariant()] = field;
				}
				else
				{
					_fields.Add(field.Name.ToUpperInvariant(), field);
				}
			}

			public bool ContainsField(string name)
			{
				string fieldName = name.ToUpperInvariant();

				return _fields.ContainsKey(fieldName);
			}

            public void Clear()
            {
                _fields.Clear();
            }

			/// <summary>
			/// Each field is copied through DbField.Clone, so assigning a new Value in the copy
			/// leaves the original field untouched.
			/// </summary>
			public IDbFieldCollection Clone()
			{
				IDbFieldCollection fields = new DbFieldCollection();

				for (int i = 0; i < _fields.Count; i++)
				{
					fields.Add(this[i].Clone());
				}

				return fields;
			}

		    /// <summary>
		    /// Serialize to XML
		    /// </summary>
		    /// <returns></returns>
			public string SerializeToXml()
			{
				return SerializeToXml("");
			}

		    /// <summary>
		    /// Serialize to XML
		    /// </summary>
		    /// <param name="append">Append a string inside of the XML - inside of the field collection.</param>
		    /// <returns></returns>
		    public string SerializeToXml(string append)
		    {
		        string sValue = "<iDbFieldCollection>\r\n";
		        for (int i = 0; i < _fields.Count; i++)
		        {
		            sValue += ((IDbField)_fields[i]).SerializeToXml() + "\r\n";
		        }
		        if (!string.IsNullOrEmpty(append))
		        {
		            sValue += append + "\r\n";
		        }
		        sValue += "</iDbFieldCollection>";

		        return sValue;
		    }

		    /// <summary>
		    /// Clears the collection before reading, then adds one field for each iDbField child
		    /// and ignores other child nodes. A malformed field stops the load with false and
		    /// leaves the fields read so far in place.
		    /// </summary>
		    public bool DeserializeFromXml(XmlNode node)
		    {
		        if (node == null)
		            return false;
		        if (node.Name != "iDbFieldCollection")
		            return false;

		        Clear();

		        foreach (XmlNode xmlNode in node.ChildNodes)
		        {
		            if (xmlNode.Name != "iDbField")
		            {
		                continue;
		            }

		            var field = new DbField();
		            if (!field.DeserializeFromXml(xmlNode))
		                return false;

		            Add(field);
		        }

		        return true;
		    }
		}

        [Serializable()]
        private class DbField : IDbField, ICloneable<IDbField>, IXmlSerializable
        {
	        /// <summary>
	        /// Written in place of boolean values in Number fields, both in query literals and in
	        /// XML.
	        /// </summary>
	        private const string TrueAsString = "-1";
	        private const string FalseAsString = "0";


            /// <summary>
            /// A default-constructed field has a null Value; ValueAsString, ValueAsDouble and the
            /// formatting methods call Value.ToString() and so need a value to be set first.
            /// </summary>
            public DbField()
            {
				IsAutoIncrement = false;
                Value = null;
                Type = eFieldType.Number;
                Name = string.Empty;
            }

            public DbField(string name, eFieldType type, object value)
            {
				IsAutoIncrement = false;
                Name = name;
                Type = type;
                Value = value;
            }

            public string Name { get; set; }

            public eFieldType Type { get; set; }

            /// <summary>
            /// Holds whatever was assigned: a reader value, a type default, or a string after an
            /// XML load. The ValueAs getters convert it when read, and their setters store the
            /// given value unchanged.
            /// </summary>
            public object Value { get; set; }

            public int ValueAsInt
            {
                get { return Converter.ToInt(Value); }
                set { Value = value; }
            }

            public double ValueAsDouble
            {
                get { return Converter.ToDouble(Value.ToString()); }
                set { Value = value; }
            }

            public string ValueAsString
            {
                get { return Value.ToString(); }
                set { Value = value; }
            }

            public DateTimeOffset ValueAsDateTimeOffset
            {
                // Resolves in order. A string is parsed, and InvalidCastException is thrown if
                // that fails. A number is taken as an OLE Automation date and given the local
                // offset, because FromOADate returns an unspecified-kind DateTime. Anything else
                // must already be a DateTimeOffset, or the cast throws.
                get
                {
                    if (TypeUtil.IsString(Value))
                    {
                        DateTimeOffset dateTimeOffset;
                        if(!DateTimeOffset.TryParse(Value.ToString(), out dateTimeOffset))
                        {
                            throw new InvalidCastException("Could not convert the field value to datetimeoffset");
                        }
                        return dateTimeOffset;
                    }
                    
                    if (TypeUtil.IsNumber(Value))
                    {
                        var dateTime = DateTime.FromOADate(ValueAsDouble);
                        return new DateTimeOffset(dateTime);
                    }
                    
                    return (DateTimeOffset)Value;
                }
                set { Value = value; }
            }

            public bool ValueAsBool
            {
                get { return Converter.ToBoolean(Value); }
                set { Value = value; }
            }

			public bool IsAutoIncrement { get;set; }

            /// <summary>
            /// Renders Value as a SQL literal for the field's kind. Text "abc" is passed through
            /// Query.FormatString and then quoted; Number true becomes TrueAsString, an empty
            /// Number becomes "0", and 2.5 becomes "2.5" through invariant formatting. Value must
            /// not be null, because it is converted to a string first.
            /// </summary>
            public string GetValueForQuery()
            {
                string valueAsString = Value.ToString();
                switch (Type)
                {
                    case eFieldType.Text:
                        valueAsString = Query.FormatString(valueAsString);
                        valueAsString = "'" + valueAsString + "'";

                        return valueAsString;
                    case eFieldType.Number:
						if (TypeUtil.IsBoolean(Value))
						{
							valueAsString = Converter.ToBoolean(Value) ? TrueAsString : FalseAsString;
							return valueAsString;
						}

                        if (valueAsString == string.Empty)
                            valueAsString = "0";

						double valueAsDouble = Converter.ToDouble(valueAsString);

                        return valueAsDouble.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    case eFieldType.DateTimeOffset:
                        // Goes through ValueAsDateTimeOffset, so a string value read back from XML
                        // is parsed here and can throw.
                        valueAsString = Query.FormatDateTimeOffset(ValueAsDateTimeOffset);
                        valueAsString = "'" + valueAsString + "'";

                        return valueAsString;
                }

                return valueAsString;
            }

            /// <summary>
            /// Unlike GetValueForQuery, an empty Number becomes FalseAsString, and Text and
            /// DateTimeOffset values are written with plain ToString, unquoted, inside a CDATA
            /// section.
            /// </summary>
            private string GetValueForSerialization()
            {
                string value = string.Empty;
                switch (Type)
                {
                    default:
                        value = Value.ToString();
                        break;
                    case eFieldType.Number:
						if (TypeUtil.IsBoolean(Value))
						{
							value = Converter.ToBoolean(Value) ? TrueAsString : FalseAsString;
						}
						else if (Value.ToString() == string.Empty)
						{
							value = FalseAsString;
						}
						else
						{
							value = Converter.ToDouble(Value.ToString()).ToString(CultureInfo.InvariantCulture).Replace(",", ".");    
						}                        
                        break;
                }

	            // Splits any "]]>" across two CDATA sections so the text cannot end the section
	            // early. Example: "a]]>b" becomes "<![CDATA[a]]]]><![CDATA[>b]]>", whose InnerText
	            // reads back as "a]]>b".
	            value = value.Replace("]]>", "]]]]><![CDATA[>");
                return "<![CDATA[" + value + "]]>";
            }

            /// <summary>
            /// Copies the Value reference without converting it, so the clone keeps the same
            /// runtime type of value.
            /// </summary>
            public IDbField Clone()
            {
                IDbField field = new DbField();

                field.Name = Name;
                field.Type = Type;
                field.Value = Value;
				field.IsAutoIncrement = IsAutoIncrement;

                return field;
            }

            public string SerializeToXml()
            {
                return SerializeToXml("");
            }

            public string SerializeToXml(string append)
            {
				// Example: name ID, type Number, auto-increment set and value 5 give <iDbField
				// name="ID" type="0" isAutoIncrement="1"><![CDATA[5]]></iDbField>; the attribute
				// is omitted when the flag is false.
				string autoincrement = IsAutoIncrement ? " isAutoIncrement=\"1\"" : "";

                return string.Format("<iDbField name=\"{0}\" type=\"{1}\"{2}>{3}{4}</iDbField>", Name, (int)Type, autoincrement, GetValueForSerialization(), append);
            }

            /// <summary>
            /// Requires the name and type attributes and returns false, without changing the field,
            /// when any check fails. The value is always stored as the element's text, so numbers
            /// and booleans come back as strings for the ValueAs properties to convert. A
            /// non-numeric type or isAutoIncrement attribute throws FormatException from
            /// Convert.ToInt32.
            /// </summary>
            public bool DeserializeFromXml(XmlNode node)
            {
                if (node == null)
                    return false;
                if (node.Name != "iDbField")
                    return false;
                if (node.Attributes == null)
                    return false;
                if (node.Attributes["name"] == null)
                    return false;
                if (node.Attributes["type"] == null)
                    return false;

                Name = node.Attributes["name"].Value;
                Type = (eFieldType)Convert.ToInt32(node.Attributes["type"].Value, CultureInfo.InvariantCulture);
				IsAutoIncrement = node.Attributes["isAutoIncrement"] != null && Convert.ToInt32(node.Attributes["isAutoIncrement"].Value, CultureInfo.InvariantCulture) != 0;
                Value = node.InnerText;

                return true;
            }
        }
	}
}
