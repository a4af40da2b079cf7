/*
 * Holds one shared instance of each hs-backed CRUD tool and maps a property to its tool. The
 * mapping happens either by switching on PropertyType at run time or through overloads chosen by
 * the property's static type. The name selection helpers cast the chosen tool to
 * INameSelectionPropertyCRUDTool and ask it for the names available at the property's file.
 */
using MelbeRa;
using MelbeRa.PropertyTypes;
using System;

namespace AlsaRo
{
	public static class MetadataPropertyExtenstions
	{

        /// <summary>
        /// These static fields are public and writable and shared by all callers, so replacing one
        /// changes routing everywhere.
        /// </summary>
        public static HSAttributeCRUDTool AttributeCRUDTool = new HSAttributeCRUDTool();

		public static HSKeywordCRUDTool KeywordCRUDTool = new HSKeywordCRUDTool();

        public static HSLabelCRUDTool LabelCRUDTool = new HSLabelCRUDTool();

        public static HSTagCRUDTool TagCRUDTool = new HSTagCRUDTool();

        public static HSKeepOnSiteCRUDTool KeepOnSiteCRUDTool = new HSKeepOnSiteCRUDTool();

        public static HSPathMetadataTool pathMetadataTool = new HSPathMetadataTool();

        public static CRUDTool GetCRUDTool(this MetadataProperty property)
		{
			// Each listed type returns its shared tool, and any other type throws
			// NotImplementedException.
			switch (property.PropertyType)
			{
				case METADATA_PROPERTY_TYPE.ATTRIBUTE:
					return AttributeCRUDTool;
				case METADATA_PROPERTY_TYPE.KEYWORD:
					return KeywordCRUDTool;
				case METADATA_PROPERTY_TYPE.TAG:
					return TagCRUDTool;
				case METADATA_PROPERTY_TYPE.LABEL:
					return LabelCRUDTool;
                case METADATA_PROPERTY_TYPE.KEEPONSITE:
                    return KeepOnSiteCRUDTool;
                default:
                    throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Overloads are picked at compile time, so a property held only as MetadataProperty goes
		/// through the switch above. Generic classes are invariant, so a TagProperty&lt;string&gt;
		/// does not match the TagProperty&lt;Object&gt; overload.
		/// </summary>
		public static CRUDTool GetCRUDTool(this AttributeProperty<Object> property)
		{
			return AttributeCRUDTool;
		}

        public static CRUDTool GetCRUDTool(this TagProperty<Object> property)
        {
            return TagCRUDTool;
        }

        public static CRUDTool GetCRUDTool(this LabelProperty property)
		{
			return LabelCRUDTool;
		}

		public static CRUDTool GetCRUDTool(this KeywordProperty property)
		{
			return KeywordCRUDTool;

		}

        public static CRUDTool GetCRUDTool(this KeepOnSiteProperty property)
        {
            return KeepOnSiteCRUDTool;
        }

        public static string[] GetNameSeletionList(this LabelProperty property)
        {
			// If the tool does not implement INameSelectionPropertyCRUDTool, the as cast yields
			// null and the call throws NullReferenceException.
			return (property.GetCRUDTool() as INameSelectionPropertyCRUDTool).GetNameSeletionList(property.FileName);
        }


        public static string[] GetNameSeletionList(this AttributeProperty<Object> property)
        {
            return (property.GetCRUDTool() as INameSelectionPropertyCRUDTool).GetNameSeletionList(property.FileName);
        }

        
    }
}
