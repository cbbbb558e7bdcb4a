/*
 * Describes one node of the symbol search category tree and moves it over the bit protocol. Only
 * the node's own fields travel: the id, name, description and searchable flag, and an optional
 * parent id written as a presence flag followed by the id. The object links, ParentCategory and
 * ChildCategories, are never serialized, assigned or compared, and are filled only through
 * SetParentCategory and AddChildCategory.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.SymbolSearch
{
    /// <summary>
    /// A category of the symbol search tree. The parent is sent as an id and linked after all
    /// categories are read.
    /// </summary>
    public class CategoryMetadata : ISerializable, IAssignable
    {
        private int _categoryId;
        private string _name;
        private string _description;
        private bool _isSearchable;
        /// <summary>
        /// Null marks a root category; this is the wire-level link, while _parentCategory holds the
        /// resolved object.
        /// </summary>
        private int? _parentCategoryId;
        private CategoryMetadata _parentCategory;
        /// <summary>
        /// Created once and only appended to, and ChildCategories returns this same list rather
        /// than a copy.
        /// </summary>
        private readonly List<CategoryMetadata> _childCategories = new List<CategoryMetadata>();

        public CategoryMetadata(int categoryId, string name, string description, bool isSearchable, int? parentCategoryId)
        {
            _categoryId = categoryId;
            _name = name;
            _description = description;
            _isSearchable = isSearchable;
            _parentCategoryId = parentCategoryId;
        }

        public CategoryMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public int CategoryId
        {
            get { return _categoryId; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public bool IsSearchable
        {
            get { return _isSearchable; }
        }

        public int? ParentCategoryId
        {
            get { return _parentCategoryId; }
        }

        public CategoryMetadata ParentCategory
        {
            get { return _parentCategory; }
        }

        public IList<CategoryMetadata> ChildCategories
        {
            get { return _childCategories; }
        }

        public void SetParentCategory(CategoryMetadata parentCategory)
        {
            _parentCategory = parentCategory;
        }

        /// <summary>
        /// Does not set the child's parent or check for duplicates, so adding the same child twice
        /// lists it twice.
        /// </summary>
        public void AddChildCategory(CategoryMetadata childCategory)
        {
            _childCategories.Add(childCategory);
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteVarByteULong((ulong)_categoryId);
            // A null name or description is written as an empty string, so after a round trip it
            // reads back as empty, not null.
            writer.WriteString(_name ?? string.Empty);
            writer.WriteString(_description ?? string.Empty);
            writer.WriteBool(_isSearchable);
            // The flag lets a reader tell a root category from a category whose parent id is 0.
            writer.WriteBool(_parentCategoryId.HasValue);
            if (_parentCategoryId.HasValue)
            {
                writer.WriteVarByteULong((ulong)_parentCategoryId.Value);
            }
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            _categoryId = (int)reader.ReadVarByteULong();
            _name = reader.ReadString();
            _description = reader.ReadString();
            _isSearchable = reader.ReadBool();
            _parentCategoryId = reader.ReadBool() ? (int?)(int)reader.ReadVarByteULong() : null;
        }

        /// <summary>
        /// Copies the category's own fields; the tree links stay as they are.
        /// </summary>
        public virtual void Assign(object obj)
        {
            // Throws InvalidCastException for an object of any other type, and a null argument
            // fails on the first field read.
            var other = (CategoryMetadata)obj;
            _categoryId = other._categoryId;
            _name = other._name;
            _description = other._description;
            _isSearchable = other._isSearchable;
            _parentCategoryId = other._parentCategoryId;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CategoryMetadata;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance. Parent and child objects are not compared, so two categories with the same
            // fields but different linked objects are equal.
            return other != null && other.GetType() == GetType() && _categoryId == other._categoryId && _name == other._name
                   && _description == other._description && _isSearchable == other._isSearchable
                   && _parentCategoryId == other._parentCategoryId;
        }

        public override int GetHashCode()
        {
            // Hashes only the id and name, both of which Equals also compares, so equal categories
            // always get equal hashes.
            return HashCodeUtility.SEED.hash(_categoryId).hash(_name);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(CategoryMetadata))
                .Append("CategoryId", _categoryId)
                .Append("Name", _name)
                .Append("IsSearchable", _isSearchable)
                .Append("ParentCategoryId", _parentCategoryId)
                .ToString();
        }
    }
}
