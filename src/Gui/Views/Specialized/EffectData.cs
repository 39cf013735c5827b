/*
 * Wraps an Effect as a data object; Convert unwraps it and returns null for anything that is not
 * an EffectData.
 */
using Fenrinix.Core;

namespace Fenrinix.Gui.Views.Specialized {

    public class EffectData {

        public readonly Effect Value;

        public static Effect Convert(object data) {
            EffectData effect = data as EffectData;

            if (effect == null) {
                return null;
            }
            return effect.Value;
        }

        public EffectData(Effect value) {
            Value = value;
        }
    }
}
