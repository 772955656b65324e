using System;
using System.Data;

namespace TelneNo
{
	/// <summary>
	/// Summary description for DbObjectFactory.
	/// </summary>
	public sealed class DbObjectFactory
	{
		//This method will invoke the constructor of database object depending upon the kind of its.
		public static IDbObject CreateNew(string TableName, int Id)
		{
			// Maps a table name to its typed object; the name must match exactly, and unknown
			// tables return null.
			switch(TableName)
			{
				case "AV_Companies":  
					return new LorreLio.Company(Id);
				case "AV_Groups":
					return new LorreLio.Group(Id);
				case "AV_Users":
					return new LorreLio.User(Id);
				case "AV_Surveys":
					return WeldeTra.SurveyFactory.GetSurvey(Id);
				case "AV_Rights":
					return new LorreLio.Right(Id);
				case "AV_Language":
					return MelveZo.LanguageFactory.GetLanguage(Id);
				case "AV_ChartTemplates":
					return DranoRo.ChartTemplateFactory.GetChartTemplate(Id);
				case "AV_Survey_Weightings":
					return WeldeTra.WeightingFactory.GetWeighting(Id);
				case "AV_Survey_SubPopulations":
					return WeldeTra.SubPopulationFactory.GetSubPopulation(Id);
				case "AV_Survey_Variables":
					return WeldeTra.CalculatedQuestionFactory.GetCalculatedQuestion(Id);
				case "AV_TabStyles":
					return EvnoTec.TabStyleFactory.GetTabStyle(Id);
				case "AV_Folders":
					return Analysis.UserData.PortfolioFactory.GetPortfolio(Id);
			}
			return null;
		}

		//This method will invoke the constructor of database object depending upon the kind of its.
		public static IDbObject CreateNew(string TableName, DbObjectComposite DbObject)
		{
			switch(TableName)
			{
				case "AV_Companies":  
					return new LorreLio.Company(DbObject);
				case "AV_Groups":
					return new LorreLio.Group(DbObject);
				case "AV_Users":
					return new LorreLio.User(DbObject);
				case "AV_Surveys":
					return WeldeTra.SurveyFactory.GetSurvey(DbObject, true);
				case "AV_Rights":
					return new LorreLio.Right(DbObject);
				case "AV_Language":
					return MelveZo.LanguageFactory.GetLanguage(DbObject);
				case "AV_ChartTemplates":
					return DranoRo.ChartTemplateFactory.GetChartTemplate(DbObject);
				case "AV_Survey_Weightings":
					return WeldeTra.WeightingFactory.GetWeighting(DbObject);
				case "AV_Survey_SubPopulations":
					return WeldeTra.SubPopulationFactory.GetSubPopulation(DbObject);
				case "AV_Survey_Variables":
					return WeldeTra.CalculatedQuestionFactory.GetCalculatedQuestion(DbObject);
				case "AV_TabStyles":
					return EvnoTec.TabStyleFactory.GetTabStyle(DbObject);
				case "AV_Folders":
					return Analysis.UserData.PortfolioFactory.GetPortfolio(DbObject);
			}
			return null;
		}		
		#region Nested class : DbFieldCollection
		//Implement the DbFieldCollection
		[Serializable]
		private class DbFieldCollection : IDbFieldCollection, MelveZo.ICloneable<IDbFieldCollection>
		{
			private MelveZo.HashList m_arrFields;
			public DbFieldCollection() 
			{
				m_arrFields = new MelveZo.HashList();
			}
			public DbFieldCollection(DataTable TableSchema) 
			{
				this.Init(TableSchema, null);
			}
			public DbFieldCollection(DataTable TableSchema, IDataReader Record) 
			{
				this.Init(TableSchema, Record);
			}			
			/// <summary>
			/// Builds one field per schema row. DATA_TYPE 130 is treated as text and every other
			/// type as a number. Without a record, fields default to 0 or an empty string.
			/// </summary>
			private void Init(DataTable TableSchema, System.Data.IDataReader Record) 
			{
				m_arrFields = new MelveZo.HashList();
				for(int i=0; i < TableSchema.Rows.Count; i++) 
				{			
					//Retrieve the name of the field
					string Name = ((string)(TableSchema.Rows[i].ItemArray[TableSchema.Rows[i].Table.Columns["COLUMN_NAME"].Ordinal])).ToUpper();
					//Retrieve the type of the field
					int nType = (int)(TableSchema.Rows[i].ItemArray[TableSchema.Rows[i].Table.Columns["DATA_TYPE"].Ordinal]);
					eFieldType Type = eFieldType.NUMBER;
					if (nType == 130) Type = eFieldType.TEXT;
					//Next we assign to the field it's value
					object Value = null;
					if (Type == eFieldType.NUMBER) Value = 0;
					else Value = string.Empty;
					// Record values replace the defaults as they are, so a database null ends up
					// stored as DBNull.
					if (Record != null) Value = Record[Name];
					this.Add(new DbField(Name, Type, Value));
				}
			}
			#region IDbFieldCollection Members
			//Implement the indexor property
			public IDbField this[int Index]
			{
				get { return (IDbField)m_arrFields[Index]; }
				set { m_arrFields[Index] = value; }
			}
			public IDbField this[string Key]
			{
				get 
				{ 					
					string strName = Key.ToUpper();
					return (IDbField)m_arrFields[strName]; 
				}
				set 
				{ 
					string strName = Key.ToUpper();
					m_arrFields[strName] = value;
				}
			}
			public int Count
			{
				get { return m_arrFields.Count; }
			}
			/// <summary>
			/// A field with a duplicate name replaces the existing entry and does not add a second
			/// one.
			/// </summary>
			public void Add(IDbField Field) 
			{
				if (m_arrFields.ContainsKey(Field.Name.ToUpper())) 
				{
					m_arrFields[Field.Name.ToUpper()] = Field;
					return;
				}
				m_arrFields.Add(Field.Name.ToUpper(), Field);
			}
			public bool ContainsField(string Name) 
			{
				string strName = Name.ToUpper();
				return m_arrFields.ContainsKey(strName);
			}
			public void Clear() 
			{
				m_arrFields.Clear();
			}
			/// <summary>
			/// Each field is cloned, but the field values themselves are copied by reference.
			/// </summary>
			public IDbFieldCollection Clone() 
			{
				IDbFieldCollection arrNewFields = new DbFieldCollection();
				for (int i = 0; i < m_arrFields.Count; i++) 
				{
					arrNewFields.Add(this[i].Clone());
				}
				return arrNewFields;
			}		
			#endregion
		}
		#endregion
		#region Nested class : DbField
		[Serializable]
		private class DbField : IDbField, MelveZo.ICloneable<IDbField>
		{
			private const string BOOLEAN_TYPE = "Boolean";
			private string m_strName = string.Empty;
			private object m_oValue;
			private eFieldType m_nType;
			private bool m_isAutoIncrement;
			/// <summary>
			/// Booleans go to SQL as -1 for true and 0 for false.
			/// </summary>
			private const string TRUE_AS_STRING = "-1";
			private const string FALSE_AS_STRING = "0";

			public DbField() { }
			public DbField(string Name, eFieldType Type, object Value) 
			{
				m_strName = Name;
				m_nType = Type;
				m_oValue = Value;
			}

			#region IDbField members
			//Implement the 3 properties
			public string Name
			{
				get { return m_strName;}
				set { m_strName = value;}
			}
			public eFieldType Type
			{
				get { return m_nType;}
				set { m_nType = value;}
			}
			public object Value
			{
				get { return m_oValue;}
				set { m_oValue = value;}
			}
			public int ValueAsInt
			{
				//No need to surround with a try .. catch statement. No exception will be thrown up.
				get { return MelveZo.Converter.ToInt(m_oValue); } 
				set { m_oValue = value; }
			}
			public double ValueAsDouble
			{
				//No need to surround with a try .. catch statement. No exception will be thrown up.
				get 
				{ 
					// Goes through ToString first, so a null value throws here.
					return MelveZo.Converter.ToDouble(m_oValue.ToString()); 				
				} 
				set { m_oValue = value; }
			}
			public string ValueAsString
			{	//No need to surround with a try .. catch statement. No exception will be thrown up.
				// Throws when the value is null.
				get{ return m_oValue.ToString();} 
				set { m_oValue = value; }
			}
			public bool ValueAsBool
			{
				//No need to surround with a try .. catch statement. No exception will be thrown up.
				get{ return MelveZo.Converter.ToBoolean(m_oValue); }  
				set { m_oValue = value; }
			}
			public bool IsAutoIncrement
			{
				get {return m_isAutoIncrement;}
				set {m_isAutoIncrement = value;}
			}
			#endregion
			//Return the value of the field for a SQL Synthax
			public string GetValueForQuery() 
			{
				string strValue = m_oValue.ToString();
				switch(this.Type) 
				{
					//The field is a text field.
					case eFieldType.TEXT:						
						//We replace all quote by two quote.						
						strValue = Query.FormatString(strValue);
						//Then we surround the string with quote.
						strValue = "'" + strValue + "'";
						return strValue;
					//The field is a numeric field
					case eFieldType.NUMBER:	
						//Specific case for Boolean. For some database, the value -1 is 
						//use to represent a TRUE and 0 represent a FALSE. 
						//For other database, we use a Boolean value as is.
						//The latter case apply for Interbase, etc. 
						if (this.Value.GetType().Name == BOOLEAN_TYPE) 
						{
							bool booValue = MelveZo.Converter.ToBoolean(this.Value);
							strValue = booValue ? TRUE_AS_STRING : FALSE_AS_STRING;
							return strValue;
						}	
						//In the case the value is empty string,
						//we convert it to the value 0.					
						if (strValue == String.Empty) strValue = "0";
						//We make sure that the float value uses the character "." and
						//not the win regional setting because we replace that character
						//at the end of this method by ",".
						double dValue = MelveZo.Converter.ToDouble(strValue);
						// Any comma is swapped for a dot so the decimal separator does not depend
						// on regional settings.
						return dValue.ToString().Replace(",",".");
					default:
						return strValue;
				}			
			}
			#region ICloneable Members

			public IDbField Clone()
			{
				IDbField dbfClone = new DbField();
				dbfClone.Name = this.m_strName;
				dbfClone.Type = this.m_nType;
				dbfClone.Value = this.Value;
				dbfClone.IsAutoIncrement = this.m_isAutoIncrement;
				return dbfClone;
			}
			#endregion
		}		
		#endregion
		public enum eFieldType
		{
			NUMBER = 0,
			TEXT,
		}
		//Return an empty field
		public static IDbField GetDbField()
		{
			return new DbField();
		}
		public static IDbField GetDbField(string Name, eFieldType Type, object Value) 
		{
			return new DbField(Name, Type, Value);
		}		
		//Create an empty collection
		public static IDbFieldCollection GetDbFieldCollection()
		{
			return new DbFieldCollection();
		}
		//Create the field collection with the schema of the database
		public static IDbFieldCollection GetDbFieldCollection(DataTable TableSchema) 
		{
			return new DbFieldCollection(TableSchema);
		}
		//Create the field collection with the schema of the database
		//AND a record
		public static IDbFieldCollection GetDbFieldCollection(DataTable TableSchema, IDataReader Record) 
		{
			return new DbFieldCollection(TableSchema, Record);
		}
	}
}
