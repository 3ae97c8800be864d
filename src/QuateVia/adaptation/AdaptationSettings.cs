/*
 * Reads a level's adaptation parameters from a name-to-text map. A parameter's enum member gives
 * the key, and its [Template] attribute, when present, picks the type the text is converted to,
 * using the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace QuateVia.adaptation
{
    /// <summary>
    /// The adaptation parameters a level sets, by name; each parameter's enum member says its type with [Template].
    /// </summary>
    public class AdaptationSettings
    {
        public Dictionary<string, string> parameters = new Dictionary<string, string>();

        public T GetAdaptationParam<T>(Enum param, T defaultValue)
        {
            string text;
            // A null map or a missing key returns the default; the key is the enum member's name
            // as ToString gives it.
            if (parameters == null || !parameters.TryGetValue(param.ToString(), out text))
                return defaultValue;

            TemplateAttribute template = param.GetType().GetField(param.ToString()).GetCustomAttribute<TemplateAttribute>();
            Type type = template != null ? template.type : typeof(T);
            // The converted value is then cast to T, so a [Template] type that differs from T must
            // still unbox to T.
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TemplateAttribute : Attribute
    {
        public readonly Type type;

        public TemplateAttribute(Type type)
        {
            this.type = type;
        }
    }
}
