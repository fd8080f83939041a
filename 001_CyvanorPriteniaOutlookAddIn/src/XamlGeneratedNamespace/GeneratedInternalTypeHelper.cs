/*
 * Lets the WPF XAML loader create objects and reach members that are not public by routing
 * reflection through this InternalTypeHelper subclass. Each override is a thin call into
 * System.Reflection.
 */
namespace XamlGeneratedNamespace {
    
    
    /// <summary>
    /// GeneratedInternalTypeHelper
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class GeneratedInternalTypeHelper : global::System.Windows.Markup.InternalTypeHelper {
        
        /// <summary>
        /// The Public and NonPublic instance flags let the loader use a non-public parameterless
        /// constructor.
        /// </summary>
        protected override object CreateInstance(global::System.Type type, global::System.Globalization.CultureInfo culture) {
            return global::System.Activator.CreateInstance(type, ((global::System.Reflection.BindingFlags)((((global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic) 
                            | global::System.Reflection.BindingFlags.Instance) 
                            | global::System.Reflection.BindingFlags.CreateInstance))), null, null, culture);
        }
        
        /// <summary>
        /// Get and set use default binding flags and rely on the PropertyInfo the loader has
        /// already resolved.
        /// </summary>
        protected override object GetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, global::System.Globalization.CultureInfo culture) {
            return propertyInfo.GetValue(target, ((global::System.Reflection.BindingFlags)((global::System.Reflection.BindingFlags)(global::System.Reflection.BindingFlags.Default))), null, null, culture);
        }
        
        protected override void SetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, object value, global::System.Globalization.CultureInfo culture) {
            propertyInfo.SetValue(target, value, ((global::System.Reflection.BindingFlags)((global::System.Reflection.BindingFlags)(global::System.Reflection.BindingFlags.Default))), null, null, culture);
        }
        
        /// <summary>
        /// Calls a non-public instance method named _CreateDelegate on the target, passing the
        /// delegate type and handler name. A target type without that method makes InvokeMember
        /// throw MissingMethodException.
        /// </summary>
        protected override global::System.Delegate CreateDelegate(global::System.Type delegateType, object target, string handler) {
            return ((global::System.Delegate)(target.GetType().InvokeMember("_CreateDelegate", ((global::System.Reflection.BindingFlags)((global::System.Reflection.BindingFlags.InvokeMethod | (global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)))), null, target, new object[] {
                        delegateType,
                        handler}, null)));
        }
        
        /// <summary>
        /// Attaches the handler through EventInfo, which calls the event's add accessor.
        /// </summary>
        protected override void AddEventHandler(global::System.Reflection.EventInfo eventInfo, object target, global::System.Delegate handler) {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}
