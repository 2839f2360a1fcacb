/*
 * Gathers search results, meaning database records and pointer files in one mixed list, along with
 * paging counters, timings, CGI parameters and exceptions. It renders them as an XML or JSON
 * response with a record-list section and a diagnostic section. Callers fill it through AddRecord,
 * AddScanResult, AddPointerFiles, AddError and the property setters, then call ToXml or ToJson.
 * Both serializers walk the same state and recompute the link resolve time from the records as
 * they go. The XmlType fixed at construction picks which per-record rendering is used, and
 * nullable backing fields let the output omit values that were never set while the public getters
 * supply defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using Pelnemex.Record;
using System.Xml.Linq;

namespace Pelnemex.Xml
{
	/// <summary>
	/// Enumerating it yields the raw stored items, which are record objects and pointer-file
	/// objects in the order they were added.
	/// </summary>
	public class PelnemexRecordList : IPelnemexRecordList, IEnumerable
	{
		/// <summary>
		/// A null value in these fields means "never set". The serializers test HasValue and leave
		/// the element out, while the public getters substitute a default such as the record count,
		/// 1 or 0.
		/// </summary>
		private int? hits;
		private int? hitsOnDisplay;
		private int? startFrom;
		private int? forward;
		private int? backward;
		private int? limit;
		/// <summary>
		/// Has no setter. Only ToXml and ToJson write it, by resetting it to 0 and summing the
		/// LinkResolveTime of each record they render.
		/// </summary>
		private double? linkResolveTime;
		private double? xmlCreationTime;
		private double? responseTime;
		/// <summary>
		/// Applies to every stored exception at once; whichever of the constructor or AddError ran
		/// last decides it.
		/// </summary>
		private bool debug;

		private const string HitsOnDisplayElementName = "hits_on_display";
		private const string XmlTypeElementName = "xmltype";
		private const string StartFromElementName = "first_item";
		private const string ForwardElementName = "forward";
		private const string BackwardElementName = "backward";
		private const string LimitElementName = "limit";
		private const string DbNameElementName = "dbname";
		private const string DsNameElementName = "dsname";
		private const string XmlResponseTimeElementName = "response_time";
		private const string XmlCreationTimeElementName = "xml_creation_time";
		private const string LinkResolveTimeElementName = "link_resolve_time";
		private const string CgiStringElementName = "cgistring";
		private const string ParamElementName = "param";
		private const string MessageElementName = "message";
		private const string SqlStatementElementName = "sqlStatement";
		private const string StackTraceElementName = "stack";
		private const string FrameElementName = "frame";
		private const string UnitAttributeName = "unit";
		private const string NameAttributeName = "name";
		private const string CultureAttributeName = "culture";

		/// <summary>
		/// Timings are formatted with this fixed culture so the decimal separator is a period
		/// whatever the server culture is, and the same name is written out as the culture
		/// attribute.
		/// </summary>
		private const string Culture = "en-US";
		private const string MSValue = "mS";

		private readonly Dictionary<string, string> cgiParameters = new Dictionary<string, string>();
		/// <summary>
		/// Holds both IPelnemexRecord and IPointerFile instances; the typed accessors below cast,
		/// so asking for the wrong kind at an index throws InvalidCastException.
		/// </summary>
		private readonly List<object> recordList = new List<object>();
		private readonly List<Exception> exceptions = new List<Exception>();

		public PelnemexRecordList(PelnemexXmlType xmlType)
		{
			XmlType = xmlType;
			ExceptionInfo = new List<Exceptions.LinkExceptionInfo>();
		}

		/// <summary>
		/// When the exception is a DatabaseWriteException, its Record is also put into the list so
		/// the response shows the record that failed to write.
		/// </summary>
		public PelnemexRecordList(PelnemexXmlType xmlType, Exception ex, bool debug = false)
			: this(xmlType)
		{
			exceptions.Add(ex);
			this.debug = debug;

			if (ex is DatabaseWriteException)
			{
				recordList.Add(((DatabaseWriteException) ex).Record);
			}
		}

		#region Implementation of IEnumerable

		IEnumerator IEnumerable.GetEnumerator()
		{
			return recordList.GetEnumerator();
		}

		#endregion

		#region Implementation of IPelnemexRecordList

		#region Output methods

		/// <summary>
		/// Builds the diagnostic element first, then the record list, and places diagnostics after
		/// the records in the root. Hits is always written, falling back to the item count when
		/// unset.
		/// </summary>
		public string ToXml(IRequestedFieldList requestedFields = null, IEnumerable<string> fields = null)
		{
			var diagnosticElement = new XElement(
				PelnemexXmlElement.Diagnostic,
				new XElement(PelnemexXmlElement.Hits, Hits),
				new XElement(XmlTypeElementName, XmlType)
				);

			// Reads the field rather than the property, so an unset value is omitted instead of
			// being reported as the record count.
			if (hitsOnDisplay.HasValue)
			{
				diagnosticElement.Add(new XElement(HitsOnDisplayElementName, hitsOnDisplay));
			}

			//error
			if (this.Message != null)
			{
				diagnosticElement.Add(new XElement(MessageElementName, this.Message));
			}

			//exceptions
			foreach (var ex in exceptions)
			{
				// Each exception gets its own error element; in non-debug mode it carries only the
				// message.
				var errorElement = new XElement(PelnemexXmlElement.Error);

				//diagnosis
				if (debug)
				{
					errorElement.Add(new XElement(PelnemexXmlElement.Info, ex.GetType().FullName));
				}

				//error message
				errorElement.Add(new XElement(MessageElementName, ex.Message));

				//additional debug information
				if (debug)
				{
					var sqlEx = ex as PelnemexSqlException;
					if (sqlEx != null) //sql statement
					{
						errorElement.Add(new XElement(SqlStatementElementName, sqlEx.SqlStatement));
					}

					//stack trace
					if (ex.StackTrace != null)
					{
						var stackElement = new XElement(StackTraceElementName);
						// Splitting on both '\n' and '\r' with RemoveEmptyEntries turns CRLF line
						// ends into one frame per line without empty frames between them.
						var stack =
							ex.StackTrace.Split(new[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
						foreach (var s in stack)
						{
							stackElement.Add(new XElement(FrameElementName, s));
						}
						errorElement.Add(stackElement);
					}
				}

				diagnosticElement.Add(errorElement);
			}

			//response time
			if (responseTime.HasValue)
			{
				// A response time of 12.5 is written as "12.5" with unit "mS" and culture "en-US".
				diagnosticElement.Add(
					new XElement(
						XmlResponseTimeElementName,
						new XAttribute(UnitAttributeName, MSValue),
						new XAttribute(CultureAttributeName, Culture),
						ResponseTime.ToString(new CultureInfo(Culture))
						));
			}

			//xml creation time
			if (xmlCreationTime.HasValue)
			{
				diagnosticElement.Add(
					new XElement(
						XmlCreationTimeElementName,
						new XAttribute(UnitAttributeName, MSValue),
						new XAttribute(CultureAttributeName, Culture),
						XmlCreationTime.ToString(new CultureInfo(Culture))
						));
			}

			//startfrom
			if (startFrom.HasValue)
			{
				diagnosticElement.Add(new XElement(StartFromElementName, startFrom));
			}

			//forward
			if (forward.HasValue)
			{
				diagnosticElement.Add(new XElement(ForwardElementName, forward));
			}

			//backward
			if (backward.HasValue)
			{
				diagnosticElement.Add(new XElement(BackwardElementName, backward));
			}

			//limit
			if (limit.HasValue)
			{
				diagnosticElement.Add(new XElement(LimitElementName, limit));
			}

			//database name
			if (DbName != null)
			{
				diagnosticElement.Add(new XElement(DbNameElementName, DbName));
			}

			//dataset name
			if (DsName != null)
			{
				diagnosticElement.Add(new XElement(DsNameElementName, DsName));
			}

			//cgi parameters
			if (cgiParameters.Count > 0)
			{
				var cgiStringElement = new XElement(CgiStringElementName);
				foreach (var parameter in cgiParameters)
				{
					cgiStringElement.Add(
						new XElement(ParamElementName, parameter.Value, new XAttribute(NameAttributeName, parameter.Key)));
				}

				diagnosticElement.Add(cgiStringElement);
			}

			//result
			var root = new XElement(PelnemexXmlElement.PelnemexXml);

			// Reset before summing so that calling ToXml twice does not double the total.
			linkResolveTime = 0;

			if (recordList.Count > 0)
			{
				var recordListElement = new XElement(PelnemexXmlElement.RecordList);
				root.Add(recordListElement);

				foreach (var record in recordList)
				{
					// Items that are neither a record nor a pointer file are skipped without
					// output.
					var pelnemexRecord = record as IPelnemexRecord;
					if (pelnemexRecord != null)
					{
						AddRecordXml(recordListElement, pelnemexRecord, requestedFields, fields);
						linkResolveTime += pelnemexRecord.LinkResolveTime;
					}
					else
					{
						var pointerFile = record as IPointerFile;
						if (pointerFile != null)
						{
							AddPointerFileXml(recordListElement, pointerFile);
						}
					}
				}
			}

			//link resolve time
			if (linkResolveTime > 0 && linkResolveTime.HasValue)
			{
				// Added only after the record loop because the sum is known only then, so this
				// element comes after cgistring; it is left out when the total is zero.
				diagnosticElement.Add(
					new XElement(
						LinkResolveTimeElementName,
						new XAttribute(UnitAttributeName, MSValue),
						new XAttribute(CultureAttributeName, Culture),
						LinkResolveTime.ToString(new CultureInfo(Culture))
						));
			}

			root.Add(diagnosticElement);
			var doc = new XDocument(root);

			// The XML comes back as one unindented line, unlike ToJson, which indents.
			return doc.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// Mirrors ToXml but writes neither the xmltype value nor the Message property. Stored
		/// exceptions are still reported.
		/// </summary>
		public string ToJson(IRequestedFieldList requestedFields = null, IEnumerable<string> fields = null)
		{
			var diagnosticObject =
				new JObject(new JProperty(PelnemexXmlElement.Hits.ToString(), Hits));
			var diagnosticProperty = new JProperty(PelnemexXmlElement.Diagnostic.ToString(), diagnosticObject);

			if (hitsOnDisplay.HasValue)
			{
				diagnosticObject.Add(new JProperty(HitsOnDisplayElementName, hitsOnDisplay));
			}

			//exceptions
			var errorArray = exceptions.Count > 1 ? new JArray() : null;
			if (errorArray != null)
			{
				diagnosticObject.Add(new JProperty(PelnemexXmlElement.Error.ToString(), errorArray));
			}
			foreach (var ex in exceptions)
			{
				var errorObject = new JObject();
				if (errorArray != null)
				{
					errorArray.Add(errorObject);
				}
				else
				{
					// Reached only when at most one exception exists; adding a second property
					// with the same name to a JObject would throw.
					var errorProperty = new JProperty(PelnemexXmlElement.Error.ToString(), errorObject);
					diagnosticObject.Add(errorProperty);
				}

				//diagnosis
				if (debug)
				{
					errorObject.Add(new JProperty(PelnemexXmlElement.Info.ToString(), ex.GetType().FullName));
				}

				//error message
				errorObject.Add(new JProperty(MessageElementName, ex.Message));

				//additional debug information
				if (debug)
				{
					var sqlEx = ex as PelnemexSqlException;
					if (sqlEx != null) //sql statement
					{
						errorObject.Add(new JProperty(SqlStatementElementName, sqlEx.SqlStatement));
					}

					//stack trace
					if (ex.StackTrace != null)
					{
						var stackArray = new JArray();
						var stackProperty = new JProperty(StackTraceElementName, stackArray);
						errorObject.Add(stackProperty);

						var stack = ex.StackTrace.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
						foreach (var s in stack)
						{
							stackArray.Add(new JValue(s));
						}
					}
				}
			}

			//response time
			if (responseTime.HasValue)
			{
				// Unlike the XML attributes, the timing becomes a nested object holding the
				// formatted value string, the unit and the culture.
				diagnosticObject.Add(
					new JProperty(XmlResponseTimeElementName,
						new JObject(
							new JProperty("value", ResponseTime.ToString(new CultureInfo(Culture))),
							new JProperty(UnitAttributeName, MSValue),
							new JProperty(CultureAttributeName, Culture))));
			}

			//xml creation time
			if (xmlCreationTime.HasValue)
			{
				diagnosticObject.Add(
					new JProperty(XmlCreationTimeElementName,
						new JObject(
							new JProperty("value", XmlCreationTime.ToString(new CultureInfo(Culture))),
							new JProperty(UnitAttributeName, MSValue),
							new JProperty(CultureAttributeName, Culture))));
			}

			//startFrom
			if (startFrom.HasValue)
			{
				diagnosticObject.Add(new JProperty(StartFromElementName, startFrom));
			}

			//forward
			if (forward.HasValue)
			{
				diagnosticObject.Add(new JProperty(ForwardElementName, forward));
			}

			//backward
			if (backward.HasValue)
			{
				diagnosticObject.Add(new JProperty(BackwardElementName, backward));
			}

			//limit
			if (limit.HasValue)
			{
				diagnosticObject.Add(new JProperty(LimitElementName, limit));
			}

			//database name
			if (DbName != null)
			{
				diagnosticObject.Add(new JProperty(DbNameElementName, DbName));
			}

			//dataset name
			if (DsName != null)
			{
				diagnosticObject.Add(new JProperty(DsNameElementName, DsName));
			}

			//cgi parameters
			if (cgiParameters.Count > 0)
			{
				var cgiStringObject = new JObject();
				var cgiStringProperty = new JProperty(CgiStringElementName, cgiStringObject);

				foreach (var parameter in cgiParameters)
				{
					// Dictionary keys are unique, so no duplicate property names can arise here.
					cgiStringObject.Add(new JProperty(parameter.Key, parameter.Value));
				}

				diagnosticObject.Add(cgiStringProperty);
			}

			//result
			var pelnemexJSon = new JObject();
			// The result is returned as this named property, so the text reads "name": {...}
			// rather than a braced object.
			var pelnemexJSonProperty = new JProperty(PelnemexXmlElement.PelnemexJson.ToString(), pelnemexJSon);

			linkResolveTime = 0;
			if (recordList.Count > 0)
			{
				var recordListArray = new JArray();
				var recordListProperty = new JProperty(PelnemexXmlElement.RecordList.ToString(), recordListArray);
				pelnemexJSon.Add(recordListProperty);

				foreach (var record in recordList)
				{
					// An object is appended for every item before its type is checked, so an item
					// of neither kind leaves an empty object in the array, where XML output writes
					// nothing.
					var recordObject = new JObject();
					recordListArray.Add(recordObject);

					var pelnemexRecord = record as IPelnemexRecord;
					if (pelnemexRecord != null)
					{
						AddRecordJSon(recordObject, pelnemexRecord, requestedFields, fields);
						linkResolveTime += pelnemexRecord.LinkResolveTime;
					}
					else
					{
						var pointerFile = record as IPointerFile;
						if (pointerFile != null)
						{
							// The pointer file is rendered to XML under a temporary parent so
							// FirstNode is its element. Converting it with the root omitted and
							// copying the properties makes its child elements the record's JSON
							// properties.
							var pointerFileElement = new XElement(PelnemexXmlElement.RecordList);
							AddPointerFileXml(pointerFileElement, pointerFile);
							recordObject.Add(JObject.Parse(JsonConvert.SerializeXNode(pointerFileElement.FirstNode, Formatting.None, true)).Properties());
						}
					}
				}
			}

			pelnemexJSon.Add(diagnosticProperty);
			// Diagnostics are added last, so they follow the record list in the JSON as well.
			return pelnemexJSonProperty.ToString(Formatting.Indented);
		}

		/// <summary>
		/// Turns each scan key into a synthetic record with Priref set and the key text under the
		/// "TE" tag. Narrowers are stored as numbered occurrences, so two narrowers fill
		/// narrowerTem and narrowerPriref at occurrences 1 and 2, and every value of each
		/// AdditionalData tag is appended.
		/// </summary>
		public void AddScanResult(IScanKeyList keyList)
		{
			foreach (var key in keyList)
			{
				var record = new PelnemexRecord(null, null, null) {Priref = key.Priref, ["TE"] = key.Key};

				if (key.Narrowers != null)
				{
					// Occurrence numbering starts at 1, not 0.
					var nr = 1;
					foreach (var narrower in key.Narrowers)
					{
						record["narrowerTem", nr] = narrower.Key;
						record["narrowerPriref", nr] = narrower.Priref.ToString();
						nr += 1;
					}
				}

				if (key.AdditionalData != null)
				{
					foreach (var tag in key.AdditionalData.Keys)
					{
						foreach (var value in key.AdditionalData[tag])
						{
							record.AppendValue(tag, value);
						}
					}
				}

				AddRecord(record);
			}
		}

		#region Helpers
		/// <summary>
		/// Only Structured gets the structured form; every other XmlType gets the unstructured
		/// form.
		/// </summary>
		private void AddPointerFileXml(XElement parent, IPointerFile pointerFile)
		{
			if (XmlType == PelnemexXmlType.Structured)
			{
				parent.Add(pointerFile.ToStructuredXml());
				return;
			}

			parent.Add(pointerFile.ToUnstructuredXml());
		}

		/// <summary>
		/// Mixed and Inverted render like Unstructured. Structured, and any other type, throws
		/// NotImplementedException for records, even though pointer files accept it.
		/// </summary>
		private void AddRecordXml(XElement parent, IPelnemexRecord record, IRequestedFieldList requestedFields,
			IEnumerable<string> fields)
		{
			switch (XmlType)
			{
				case PelnemexXmlType.Unstructured:
				case PelnemexXmlType.Mixed:
				case PelnemexXmlType.Inverted:
					parent.Add(record.ToUnstructuredXml(requestedFields, fields));
					break;
				case PelnemexXmlType.Grouped:
					parent.Add(record.ToGroupedXml(requestedFields, fields));
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// The record serializes to a JSON string, which is parsed so its properties can be moved
		/// into the object already placed in the array.
		/// </summary>
		private void AddRecordJSon(JObject recordObject, IPelnemexRecord record, IRequestedFieldList requestedFields,
			IEnumerable<string> fields)
		{
			switch (XmlType)
			{
				case PelnemexXmlType.Unstructured:
				case PelnemexXmlType.Mixed:
				case PelnemexXmlType.Inverted:
					recordObject.Add(JObject.Parse(record.ToUnstructuredJSon(requestedFields, fields)).Properties());
					break;
				case PelnemexXmlType.Grouped:
					recordObject.Add(JObject.Parse(record.ToGroupedJSon(requestedFields, fields)).Properties());
					break;
				default:
					throw new NotImplementedException();
			}
		}
		#endregion
		#endregion

		#region Properties

		public PelnemexXmlType XmlType { get; private set; }

		public int Hits
		{
			// Falls back to the total number of stored items, pointer files included.
			get { return hits ?? recordList.Count; }

			set { hits = value; }
		}

		public int HitsOnDisplay
		{
			get { return hitsOnDisplay ?? recordList.Count; }
			set { hitsOnDisplay = value; }
		}

		public int StartFrom
		{
			// Positions are one-based, so an unset start means the first item.
			get { return startFrom ?? 1; }

			set { startFrom = value; }
		}

		public int Forward
		{
			get { return forward ?? 0; }
			set { forward = value; }
		}

		public int Backward
		{
			get { return backward ?? 0; }
			set { backward = value; }
		}

		public int Limit
		{
			get { return limit ?? 0; }
			set { limit = value; }
		}

		#region Parameters
		public ISearch Search { get; set; }
		public string DbName { get; set; }
		public string DsName { get; set; }
		public string SearchStatement { get; set; }
		public string SortStatement { get; set; }
		#endregion

		#region Retrieved values
		/// <summary>
		/// Stays 0 until ToXml or ToJson has run.
		/// </summary>
		public double LinkResolveTime
		{
			get { return linkResolveTime ?? 0; }
		}

		public double XmlCreationTime
		{
			get { return xmlCreationTime ?? 0; }
			set { xmlCreationTime = value; }
		}

		public double ResponseTime
		{
			get { return responseTime ?? 0; }
			set { responseTime = value; }
		}
		#endregion

		public IContent BinaryContent { get; set; }

		public string Message { get; set; }

		#endregion

		#region Methods
		public void AddCgiParam(string parameter, string value)
		{
			// Indexer assignment means a repeated parameter name replaces the earlier value, so
			// the last call wins.
			cgiParameters[parameter] = value;
		}

		/// <summary>
		/// Also overwrites the debug flag for all exceptions already stored, not just this one.
		/// </summary>
		public void AddError(Exception ex, bool debug)
		{
			exceptions.Add(ex);
			this.debug = debug;
		}

		public void AddRecord(IPelnemexRecord record)
		{
			recordList.Add(record);
		}

		/// <summary>
		/// Index is zero-based into the mixed list; a pointer file at that position makes the cast
		/// throw.
		/// </summary>
		public int GetPriref(int i)
		{
			return ((IPelnemexRecord) recordList[i]).Priref;
		}

		public DateTime GetModification(int i)
		{
			return ((IPelnemexRecord) recordList[i]).Modification;
		}

		public IPelnemexRecord this[int i]
		{
			get { return (IPelnemexRecord) recordList[i]; }
		}

		public void AddPointerFile(IPointerFile pointerFile)
		{
			recordList.Add(pointerFile);
		}

		public IPointerFile GetPointerFile(int index)
		{
			return (IPointerFile) recordList[index];
		}

		/// <summary>
		/// startFrom is one-based and must be at least 1, and limit 0 means no limit. With 10
		/// files, startFrom 3 and limit 5, indexes 2 to 6 are added, giving HitsOnDisplay 5 and
		/// Hits 10. With startFrom 9 only indexes 8 and 9 fit, so HitsOnDisplay is 2. Items are
		/// appended after anything already stored, but HitsOnDisplay counts only this call's
		/// additions.
		/// </summary>
		public void AddPointerFiles(IList<IPointerFile> pointerFileList, int startFrom, int limit)
		{
			var hitsOnDisplay = 0;

			var index = startFrom - 1;
			var count = 0;
			while (index < pointerFileList.Count && count < (limit == 0 ? pointerFileList.Count : limit))
			{
				hitsOnDisplay++;
				AddPointerFile(pointerFileList[index]);
				index++;
				count++;
			}

			HitsOnDisplay = hitsOnDisplay;
			Hits = pointerFileList.Count; //not true, may be more
			StartFrom = startFrom;
			
		}
		#endregion
		#endregion

		/// <summary>
		/// Sorts the caller's list in place because BinarySearch needs sorted input. Every record's
		/// Selected flag is then set true or false, while a null list leaves all flags unchanged
		/// and pointer files are never touched.
		/// </summary>
		public void SelectRecords(List<int> prirefList)
		{
			if (prirefList != null)
			{
				prirefList.Sort();
				foreach (var recordObject in recordList)
				{
					var record = recordObject as IPelnemexRecord;
					if (record != null)
					{
						record.Selected = (prirefList.BinarySearch(record.Priref) >= 0);
					}
				}
			}
		}

		/// <summary>
		/// Created empty by the base constructor and only appended to; neither serializer writes it
		/// out.
		/// </summary>
		public List<Exceptions.LinkExceptionInfo> ExceptionInfo { get; private set; }

		public void AddExceptionInfo(Exceptions.LinkExceptionInfo exceptionInfo)
		{
			ExceptionInfo.Add(exceptionInfo);
		}

		/// <summary>
		/// Stored only; nothing in this class reads OutputType or CallBack.
		/// </summary>
		public OutputType OutputType { get; set; }

		public string CallBack { get; set; }
	}
}
