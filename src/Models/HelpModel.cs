/*
 * Holds one string, ProgramVersion, in Catel's registered-property storage so it can be bound and
 * serialized; neither constructor sets it, so it stays empty until assigned.
 */
using System;
using System.Runtime.Serialization;
using Catel.Data;
using Catel.MVVM;

namespace RalleVan.Models
{
    [Serializable]
    public class HelpModel : ModelBase
    {
        public HelpModel()
        {
        }

        protected HelpModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public static readonly PropertyData ProgramVersionProperty =
            RegisterProperty("ProgramVersion", typeof(string));
        public string ProgramVersion
        {
            get { return GetValue<string>(ProgramVersionProperty); }
            set { SetValue(ProgramVersionProperty, value); }
        }
    }
}
