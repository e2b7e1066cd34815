/*
 * Carries the result of an access check: a status, the granted permission codes, and a
 * string-to-string name map.
 */
using System.Collections.Generic;

namespace MT4ExpertAdvisor.Code.Model
{
    public class MetatraderAccessModel
    {
        public MetatraderAccessStatus Status { get; set; }
        public IEnumerable<PermissionName> Widgets { get; set; }
        public Dictionary<string, string> NameMap { get; set; }
    }
}
