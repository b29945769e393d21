/*
 * Holds a typed config value through Configgy's ConfigValueElement, with empty element build and
 * refresh hooks.
 */
using Configgy;
using UnityEngine;

namespace WelleLor
{
    public class InternalConfigValue<T>  : ConfigValueElement<T>
    {
        public InternalConfigValue(T defaultValue) : base(defaultValue) { }

        protected override void BuildElementCore(ConfiggableAttribute a, RectTransform _)
        { }

        protected override void RefreshElementValueCore()
        { }
    }
}
