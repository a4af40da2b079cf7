using MelbeRa;
using MelbeRa.PropertyTypes;
using System;

namespace AlsaRo
{
	public static class MetadataPropertyExtenstions
	{

        public static HSAttributeCRUDTool AttributeCRUDTool = new HSAttributeCRUDTool();

		public static HSKeywordCRUDTool KeywordCRUDTool = new HSKeywordCRUDTool();

        public static HSLabelCRUDTool LabelCRUDTool = new HSLabelCRUDTool();

        public static HSTagCRUDTool TagCRUDTool = new HSTagCRUDTool();

        public static HSKeepOnSiteCRUDTool KeepOnSiteCRUDTool = new HSKeepOnSiteCRUDTool();

        public static HSPathMetadataTool pathMetadataTool = new HSPathMetadataTool();

        public static BRARATECTool GetBRARATECTool(this MetadataProperty property)
		{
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

		public static BRARATECTool GetBRARATECTool(this AttributeProperty<Object> property)
		{
			return AttributeCRUDTool;
		}

        public static BRARATECTool GetBRARATECTool(this TagProperty<Object> property)
        {
            return TagCRUDTool;
        }

        public static BRARATECTool GetBRARATECTool(this LabelProperty property)
		{
			return LabelCRUDTool;
		}

		public static BRARATECTool GetBRARATECTool(this KeywordProperty property)
		{
			return KeywordCRUDTool;

		}

        public static BRARATECTool GetBRARATECTool(this KeepOnSiteProperty property)
        {
            return KeepOnSiteCRUDTool;
        }

        public static string[] GetNameSeletionList(this LabelProperty property)
        {
			return (property.GetBRARATECTool() as INameSelectionPropertyCRUDTool).GetNameSeletionList(property.FileName);
        }


        public static string[] GetNameSeletionList(this AttributeProperty<Object> property)
        {
            return (property.GetBRARATECTool() as INameSelectionPropertyCRUDTool).GetNameSeletionList(property.FileName);
        }

        
    }
}
