/*
 * Runs the on-demand variant: the shared base class asks the database whether BT generation is
 * needed and runs it only when the answer is yes. GetAuthKey supplies this plugin's fixed key
 * string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravodor.VarastoStore.PluginInterface;

namespace Dravodor.VarastoStore.POSGenerateBTPlugins
{
    public sealed class POSGenerateBTOnDemandPlugin : POSGenerateBTPluginBase
    {
        public override async Task<bool> Execute(string connectionString, IList<Parameter> parameters, System.Threading.CancellationToken cancellationToken)
        {
            return await WywolajGenerowanieBTOnDemand(connectionString, parameters, cancellationToken).ConfigureAwait(false);
        }
        protected override string GetAuthKey()
        {
            return @"ON_DEMAND_PLUGIN_AUTH_KEY_PLACEHOLDER";
        }
    }
}
