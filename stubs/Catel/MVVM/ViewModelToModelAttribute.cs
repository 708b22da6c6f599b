// Stand-in for Catel (Catel.MVVM.ViewModelToModelAttribute): maps a view-model property to the
// property of the same name on the model held in the named [Model] property.
using System;

namespace Catel.MVVM
{
    /// <summary>
    /// <c>[ViewModelToModel("ModelProp")]</c> on view-model property X keeps X in step with
    /// ModelProp.X in both directions (see ViewModelBase).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ViewModelToModelAttribute : Attribute
    {
        public ViewModelToModelAttribute(string model)
        {
            Model = model;
        }

        /// <summary>
        /// Name of the [Model] property of the same view model.
        /// </summary>
        public string Model { get; private set; }
    }
}
