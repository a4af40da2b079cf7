using System;
using System.Collections.Generic;
namespace AlsaRo.v2 {
    /// <summary>
    /// This defines the appliance driver's interface.
    /// it is the minimal implementation that the appliance needs to provide.
    /// </summary>
    public interface Driver {
        /// <summary>
        /// This will create the specified property on the file at path.
        /// </summary>
        void CreateProperty<T>(string path, T property) where T : MelbeRa.v2.BaseProperty;
        /// <summary>
        /// This will delete the specified property on the file at path.
        /// </summary>
        void DeleteProperty<T>(string path, T property) where T : MelbeRa.v2.BaseProperty;
        /// <summary>
        /// This will update the specified property on the file at path.
        /// </summary>
        void UpdateProperty<T>(string path, T property) where T : MelbeRa.v2.BaseProperty;
        /// <summary>
        /// This will return true if the property at the path exists.
        /// </summary>
        bool IsExists<T>(string path, T property) where T : MelbeRa.v2.BaseProperty;
        /// <summary>
        /// List all properties of a certain type attached to the file path.
        /// </summary>
        List<T> GetAll<T>(string path, MelbeRa.v2.PropertyType type) where T : MelbeRa.v2.BaseProperty;
        /// <summary>
        /// Gets a list of properties that are unused by the path.
        /// </summary>
        List<T> GetAvailable<T>(string path, MelbeRa.v2.PropertyType type) where T : MelbeRa.v2.BaseProperty;
        /// <summary>
        /// This will return the value for ValueProperty object (such as Double Properties and Tag Properties)
        /// </summary>
        V GetValue<T, V>(string path, T property) where T : MelbeRa.v2.ValueProperty<V>;
        /// <summary>
        /// Evaluate a rule expression at the context of that path.
        /// </summary>
        object evalExpression(string path, string expression);
    }
}
