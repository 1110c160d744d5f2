/*
 * Provides a parameter validator whose constructor and validateParameters method have empty
 * bodies, returning without effect.
 */
using System.Collections.Generic;

namespace Almevex.Services.Scenario.Internal.FakeValidation {
    internal class InputParamValidator {
        public InputParamValidator (object o) {}

        internal void validateParameters(Dictionary<string, object> parameters, bool stopAtFirstError, bool edit)
        {}
    }
}
