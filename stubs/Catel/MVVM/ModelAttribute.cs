// Stand-in for Catel (Catel.MVVM.ModelAttribute): marks the view-model property holding the model
// that [ViewModelToModel] properties map to.
using System;

namespace Catel.MVVM
{
    /// <summary>
    /// Marks a registered view-model property as a model. Assigning it (even through a private
    /// setter that calls SetValue) copies the model's mapped values into the view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ModelAttribute : Attribute
    {
    }
}
