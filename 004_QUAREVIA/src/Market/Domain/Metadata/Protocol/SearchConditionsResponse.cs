/*
 * Carries search settings, category metadata and filter metadata as one message and converts it to
 * and from a compressed bit stream. The two constructors either take ready-made values or rebuild
 * the object from a reader. Serialize writes every field into a scratch writer and compresses that
 * buffer into the output, and deserialize reads the fields back in the same order. When the
 * categories flag is set, the category section is left out of the stream and Categories is null
 * after reading. After reading, categories are linked to their parents by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

using QUAREVIA.Market.Domain.Metadata.SymbolSearch;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
	public class SearchConditionsResponse : ISerializable
	{
		public SearchConditionsResponse(
			bool categoriesAreUpToDate,
			DateTime categoriesModificationTime,
			byte minSearchStringLength,
			string unsearchableChars,
			string searchableSpecialChars,
			IList<CategoryMetadata> categories,
			IList<FilterMetadata> filters)
		{
			// Categories may be null only when the caller says they are already up to date,
			// because serialize skips them in that case; filters are always written, so they are
			// always required.
			if (! categoriesAreUpToDate) {
				QUAREVIAUtils.VerifyArgumentNotNull(categories, "categories");
			}
			QUAREVIAUtils.VerifyArgumentNotNull(filters, "filters");

			_categoriesAreUpToDate = categoriesAreUpToDate;
			_categoriesModificationTime = categoriesModificationTime;
			_minSearchStringLength = minSearchStringLength;
			_unsearchableChars = unsearchableChars;
			_searchableSpecialChars = searchableSpecialChars;
			_categories = categories;
			_filters = filters;
		}

		public SearchConditionsResponse(byte version, IBitReader reader)
		{
			deserialize(version, reader);
		}

		#region Properties
		public DateTime CategoriesModificationTime
		{
			get {
				return _categoriesModificationTime;
			}
		}

		public bool CategoriesAreUpToDate
		{
			get {
				return _categoriesAreUpToDate;
			}
		}

		public byte MinSearchStringLength
		{
			get
			{
				return _minSearchStringLength;
			}
		}

		public string UnsearchableChars
		{
			get
			{
				return _unsearchableChars;
			}
		}

		public string SearchableSpecialChars
		{
			get
			{
				return _searchableSpecialChars;
			}
		}

		public IList<CategoryMetadata> Categories
		{
			get
			{
				return _categories;
			}
		}

		public IList<FilterMetadata> Filters
		{
			get
			{
				return _filters;
			}
		}
		#endregion

		#region ISerializable Members
		public virtual IBitWriter Serialize(byte version)
		{
			IBitWriter res;
			// Results are cached per version under a lock on the cache, so concurrent callers
			// asking for the same version share one BitWriter instance and the payload is built
			// only once.
			lock (_serializedData) {
				if (! _serializedData.TryGetValue(version, out res)) {
					res = new BitWriter();
					serialize(version, res);
					_serializedData.Add(version, res);
				}
			}
			return res;
		}

		public virtual void Deserialize(byte version, IBitReader reader)
		{
			deserialize(version, reader);
		}
		#endregion

		#region Implementation
		private void serialize(byte version, IBitWriter writer)
		{
			// Fields go into a separate writer first, so the whole payload can be written as a
			// single compressed byte array at the end.
			IBitWriter output = new BitWriter();
			output.WriteBool(_categoriesAreUpToDate);
			output.WriteQUAREVIADateTime(_categoriesModificationTime);
			output.WriteByte(_minSearchStringLength);
			output.WriteString(_unsearchableChars);
			output.WriteString(_searchableSpecialChars);

			// Categories are split into plain and exchange groups, plain ones first. Deserialize
			// reads them in this order and builds the matching type for each group, so the two
			// loops must stay in this order.
			if (! CategoriesAreUpToDate) {
				IList<CategoryMetadata> simpleCategories = new List<CategoryMetadata>();
				IList<ExchangeCategoryMetadata> exchangeCategories = new List<ExchangeCategoryMetadata>();

				foreach (CategoryMetadata category in _categories) {
					if (category is ExchangeCategoryMetadata) {
						exchangeCategories.Add((ExchangeCategoryMetadata)category);
					} else {
						simpleCategories.Add(category);
					}
				}

				output.WriteVarByteULong((ulong)simpleCategories.Count);
				foreach (CategoryMetadata categoryMetadata in simpleCategories) {
					// Each item is length-prefixed, so the reader can hand every item its own
					// counted reader.
					output.WriteCountedByteArray(categoryMetadata.Serialize(version).Bytes);
				}

				output.WriteVarByteULong((ulong)exchangeCategories.Count);
				foreach (ExchangeCategoryMetadata exchangeCategoryMetadata in exchangeCategories) {
					output.WriteCountedByteArray(exchangeCategoryMetadata.Serialize(version).Bytes);
				}
			}

			output.WriteVarByteULong((ulong)_filters.Count);
			foreach (FilterMetadata fltMetadata in _filters) {
				output.WriteCountedByteArray(fltMetadata.Serialize(version).Bytes);
			}

			writer.WriteByteArrayCompressed(output.Bytes);
		}

		private void deserialize(byte version, IBitReader reader)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

			// The compressed block written by serialize is unpacked first, and every field below
			// is read from that inner buffer in the order it was written.
			IBitReader input = new BitReader(reader.ReadCompressedByteArray());

			_categoriesAreUpToDate = input.ReadBool();
			_categoriesModificationTime = input.ReadQUAREVIADateTime();
			_minSearchStringLength = input.ReadByte();
			_unsearchableChars = input.ReadString();
			_searchableSpecialChars = input.ReadString();

			if (CategoriesAreUpToDate) {
				_categories = null;
			} else {
				// Ids are collected while reading so parents can be resolved after every category
				// exists, whatever the parent's position in the stream. A repeated CategoryId
				// makes Dictionary.Add throw.
				IDictionary<int, CategoryMetadata> categoriesById = new Dictionary<int, CategoryMetadata>();
				_categories = new List<CategoryMetadata>();

				int length = (int)input.ReadVarByteULong();
				for (int i = 0; i < length; ++i) {
					CategoryMetadata category = new CategoryMetadata(version, input.GetCountedReader());
					_categories.Add(category);
					categoriesById.Add(category.CategoryId, category);
				}

				length = (int)input.ReadVarByteULong();
				for (int i = 0; i < length; ++i) {
					ExchangeCategoryMetadata category = new ExchangeCategoryMetadata(version, input.GetCountedReader());
					_categories.Add(category);
					categoriesById.Add(category.CategoryId, category);
				}

				// A category that names itself as parent, or whose parent id is not among those
				// read, is only logged and keeps no parent link. A category with a null
				// ParentCategoryId is skipped silently.
				foreach (CategoryMetadata category in _categories) {
					if (category.ParentCategoryId != null) {
						if (category.CategoryId != (int)category.ParentCategoryId) {
							CategoryMetadata parentCategory;
							if (categoriesById.TryGetValue((int)category.ParentCategoryId, out parentCategory)) {
								category.SetParentCategory(parentCategory);
								parentCategory.AddChildCategory(category);
								continue;
							}
						}
						Log.Warn("Couldn't set parent for category {0}. Parent category {1} wasn't found.", category.CategoryId, category.ParentCategoryId);
					}
				}
			}

			int filterCount = (int)input.ReadVarByteULong();
			// Filters are stored in a fixed-size array sized from the count prefix, for example 3
			// gives slots 0 to 2 filled in stream order.
			_filters = new FilterMetadata[filterCount];
			for (int i = 0; i < filterCount; ++i) {
				_filters[i] = new FilterMetadata(version, input.GetCountedReader());
			}
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(SearchConditionsResponse))
				.Append("CategoriesAreUpToDate", CategoriesAreUpToDate)
				.Append("CategoriesModificationTime", _categoriesModificationTime)
				.Append("MinSearchStringLength", _minSearchStringLength)
				.Append("UnsearchableChars", _unsearchableChars)
				.Append("SearchableSpecialChars", _searchableSpecialChars)
				.Append("Categories", _categories)
				.Append("Filters", _filters)
				.ToString();
		}

		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(this, obj)) {
				return true;
			}

			SearchConditionsResponse other = obj as SearchConditionsResponse;
			if (other == null) {
				return false;
			}
			
			// The first five fields are compared by value, and the category and filter lists are
			// compared with ArrayUtil.ListEquals.
			if (_categoriesAreUpToDate != other._categoriesAreUpToDate ||
				_categoriesModificationTime != other._categoriesModificationTime ||
 				! Object.Equals(_minSearchStringLength, other._minSearchStringLength) ||
 				! Object.Equals(_unsearchableChars, other._unsearchableChars) ||
 				! Object.Equals(_searchableSpecialChars, other._searchableSpecialChars) ||
				! ArrayUtil.ListEquals(_categories, other._categories) ||
				! ArrayUtil.ListEquals(_filters, other._filters)) {
				return false;
			}

			return true;
		}
		#endregion

		#region Fields
		private bool _categoriesAreUpToDate;
		private DateTime _categoriesModificationTime;
		private byte _minSearchStringLength;
		private string _unsearchableChars;
		private string _searchableSpecialChars;
		private IList<CategoryMetadata> _categories;
		private IList<FilterMetadata> _filters;

		private readonly IDictionary<byte,IBitWriter> _serializedData = new Dictionary<byte,IBitWriter>();
		#endregion
	}
}
