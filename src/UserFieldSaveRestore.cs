/*
 * Converts user fields to and from their XML records. Saving writes the enum name of the value
 * type, which restoring parses back to pick the concrete field class; multivalue fields also carry
 * their option list.
 */
using System.Linq;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public static class UserFieldSaveRestore
    {
        /// <summary>
        /// Returns null for null input. A FieldType that does not parse, and any type other than
        /// BOOL, NUMBER or MULTIVALUE, yields a StringUserField.
        /// </summary>
        public static IUserFields RestoreUserField(XML_UserFields savedData)
        {
            IUserFields returnField = null;
            if (savedData != null)
            {
                if (!CalAppPlatform.AppUtility.EnumTryParse(savedData.FieldType, out DataFieldTypes FieldType))
                {
                    FieldType = DataFieldTypes.STRING;
                }

                switch (FieldType)
                {
                    case DataFieldTypes.BOOL:
                        returnField = new BoolUserField(savedData.Key) { Value = savedData.Value };
                        break;
                    case DataFieldTypes.NUMBER:
                        returnField = new NumericUserField(savedData.Key) { Value = savedData.Value };
                        break;
                    case DataFieldTypes.MULTIVALUE:
                        returnField = new MultiValueUserField(savedData.Key);
                        // Options are copied in before Value is assigned; when no options were
                        // saved, the list stays as the new field created it.
                        if (savedData.ValueOptions != null)
                        {
                            savedData.ValueOptions.ForEach(tempString =>
                                (returnField as MultiValueUserField).ValueOptions.Add(tempString));
                        }

                        returnField.Value = savedData.Value;
                        break;
                    default:
                        returnField = new StringUserField(savedData.Key) { Value = savedData.Value };
                        break;
                }
            }

            return returnField;
        }

        public static XML_UserFields SaveUserField(IUserFields fieldInfo)
        {
            var returnData = new XML_UserFields
            {
                Key = fieldInfo.Key,
                Value = fieldInfo.Value,
                FieldType = fieldInfo.ValueType.ToString()
            };
            // Only multivalue fields fill ValueOptions; for the other types it stays null.
            if (fieldInfo.ValueType == DataFieldTypes.MULTIVALUE)
            {
                returnData.ValueOptions = (fieldInfo as MultiValueUserField).ValueOptions.ToArray();
            }
            return returnData;
        }
    }
}
