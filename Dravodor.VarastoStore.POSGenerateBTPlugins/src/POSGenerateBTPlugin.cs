/*
 * Runs BT generation unconditionally through the shared base class and returns true only when the
 * generating stored procedure yields at least one row. GetAuthKey supplies this plugin's fixed key
 * string.
 */
using Dravodor.VarastoStore.PluginInterface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dravodor.VarastoStore.POSGenerateBTPlugins
{
    public sealed class POSGenerateBTPlugin : POSGenerateBTPluginBase
    {
        public override async Task<bool> Execute(string connectionString, IList<Parameter> parameters, System.Threading.CancellationToken cancellationToken)
        {
            return await WywolajGenerowanieBT(connectionString, parameters, cancellationToken).ConfigureAwait(false);
        }

        protected override string GetAuthKey()
        {
            return @"PLUGIN_AUTH_KEY_PLACEHOLDER";
        }
    }
}
