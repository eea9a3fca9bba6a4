/*
 * Keeps an observable list of user-defined workflow fields, seeded with three read-only warm-up
 * fields, and exposes them by key as data-source properties. A collection handler hooks each added
 * field's PropertyChanged and reports a PropertyNames change on every add or remove; string field
 * edits are forwarded as a change of the property named by the field's key. Values are set as text
 * with per-type checks, handed out as bound field values, and saved to or restored from XML
 * records through UserFieldSaveRestore.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class WorkflowUserFields : IDisposable, ICalDataSourceProvider, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string WarmUpKey = "WarmUp";
        public const string WarmUpTimeKey = "WarmUpTime";
        public const string WarmUpMaxDevKey = "WarmUpMaxDev";

        public ObservableCollection<IUserFields> UserFields { get; private set; }

        /// <summary>
        /// The handler is attached after the defaults are added, so only fields added later are
        /// hooked and raise PropertyNames changes.
        /// </summary>
        public WorkflowUserFields()
        {
            UserFields = new ObservableCollection<IUserFields>();

            AddDefaultFields();

            UserFields.CollectionChanged += UserFieldsAddRemove;
        }

        private void AddDefaultFields()
        {
            UserFields.Add(new BoolUserField(WarmUpKey) { IsReadOnly = true });
            UserFields.Add(new NumericUserField(WarmUpTimeKey) { IsReadOnly = true });
            UserFields.Add(new NumericUserField(WarmUpMaxDevKey) { IsReadOnly = true });
        }

        /// <summary>
        /// Removed fields are unhooked and new ones hooked, so a field taken out of the list stops
        /// forwarding its changes.
        /// </summary>
        private void UserFieldsAddRemove(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var Item in e.OldItems)
                {
                    (Item as IUserFields).PropertyChanged -= UserFieldUpdated;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var Item in e.NewItems)
                {
                    (Item as IUserFields).PropertyChanged += UserFieldUpdated;
                }
            }
            OnPropertyChanged(nameof(PropertyNames));
        }

        /// <summary>
        /// Only StringUserField senders, including derived types, are forwarded; the field's Key
        /// becomes the property name, matching the keys listed in PropertyNames.
        /// </summary>
        private void UserFieldUpdated(object sender, PropertyChangedEventArgs e)
        {
            if (sender is StringUserField)
            {
                OnPropertyChanged((sender as StringUserField).Key);
            }
        }

        public string[] PropertyNames
        {
            get
            {
                return UserFields.Select(p => p.Key).ToArray();
            }
        }

        /// <summary>
        /// Sets the first field whose Key matches and returns false for an unknown key or a
        /// rejected value. Numbers must parse as double but the original text is kept; booleans are
        /// stored normalized, so "TRUE" becomes "True"; multivalue text must be one of the options;
        /// any other type accepts the text as is.
        /// </summary>
        public bool TrySetField(string fieldName, string value)
        {
            var Field = UserFields.FirstOrDefault(field => field.Key == fieldName);
            if (Field != null)
            {
                switch (Field.ValueType)
                {
                    case DataFieldTypes.NUMBER:
                        if (double.TryParse(value, out _))
                        {
                            Field.Value = value;
                            return true;
                        }
                        break;
                    case DataFieldTypes.BOOL:
                        if (bool.TryParse(value, out bool BoolVal))
                        {
                            Field.Value = BoolVal.ToString();
                            return true;
                        }
                        break;
                    case DataFieldTypes.MULTIVALUE:
                        if ((Field as MultiValueUserField) is MultiValueUserField MultiField
                            && MultiField.ValueOptions.Contains(value))
                        {
                            MultiField.Value = value;
                            return true;
                        }
                        break;
                    default:
                        Field.Value = value;
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reflected once for the Value property of IUserFields and used to bind fields whose type
        /// has no dedicated binding below.
        /// </summary>
        private static readonly PropertyInfo fieldValInfo = typeof(IUserFields).GetProperties().First(prop => prop.Name == nameof(IUserFields.Value));
        public IFieldValue GetPropertyValue(string propertyName)
        {
            // Starts as a localized error value whose tooltip names the missing key; it is
            // returned unchanged when no field has that key.
            IFieldValue returnValue = new StringFieldValue(CalAppPlatform.Localizer.LOC("ERR"), null, null)
            { FieldToolTip = string.Format(CalAppPlatform.Localizer.LOC("FIELD_NOT_FOUND"), propertyName) };
            var Field = UserFields.FirstOrDefault(UserField => UserField.Key == propertyName);
            if (Field != null)
            {
                switch (Field.ValueType)
                {
                    case DataFieldTypes.NUMBER:
                        returnValue = new BoundDoubleFieldValue(Field, NumericUserField.NumericProp, Field.IsReadOnly);
                        break;
                    case DataFieldTypes.BOOL:
                        returnValue = new BoundBoolFieldValue(Field, BoolUserField.BoolProp, Field.IsReadOnly);
                        break;
                    case DataFieldTypes.MULTIVALUE:
                        returnValue = new BoundMultiObjFieldValue(Field, MultiValueUserField.ValueProp, Field, MultiValueUserField.ValueOptionsProp);
                        break;
                    case DataFieldTypes.STRING:
                        returnValue = new BoundStringFieldValue(Field, StringUserField.ValueProp, Field.IsReadOnly);
                        break;
                    default:
                        returnValue = new BoundStringFieldValue(Field, fieldValInfo, Field.IsReadOnly);
                        break;
                }
            }
            return returnValue;

        }

        /// <summary>
        /// One record per field in list order, defaults included.
        /// </summary>
        public XML_UserFields[] GetSave()
        {
            var theData = new List<XML_UserFields>();
            foreach (IUserFields theField in UserFields)
            {
                theData.Add(UserFieldSaveRestore.SaveUserField(theField));
            }
            return theData.ToArray();
        }

        /// <summary>
        /// A saved field is added when no existing field has both its key and its runtime type;
        /// otherwise its value goes through TrySetField, so the per-type checks apply and a
        /// rejected value is dropped. A key saved with a different type is added beside the
        /// existing field, and key lookups then find the earlier one.
        /// </summary>
        public void ResotoreFields(XML_UserFields[] savedFields)
        {
            foreach (XML_UserFields tempData in savedFields)
            {
                var tempField = UserFieldSaveRestore.RestoreUserField(tempData);
                if (!UserFields.Any(t => t.Key == tempField.Key && tempField.GetType() == t.GetType()))
                {
                    UserFields.Add(tempField);
                }
                else
                {
                    TrySetField(tempField.Key, tempField.Value);
                }
            }
        }



        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the collection handler and clears the list and subscribers; _disposed makes
        /// repeat calls do nothing. The finalizer runs the same steps because disposing is not
        /// checked.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (UserFields != null)
                {
                    UserFields.CollectionChanged -= UserFieldsAddRemove;
                }
                UserFields = null;
                PropertyChanged = null;
                _disposed = true;
            }
        }

        ~WorkflowUserFields()
        {
            Dispose(false);
        }
    }
}
