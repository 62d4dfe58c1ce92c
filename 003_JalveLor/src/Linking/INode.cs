/*
 * A linked node as callers see it: identity values (type, ids, name), the current model with its
 * version and a status message, and async steps to initialize, refresh and query then assign a
 * model. NameChanged and ModelChanged report updates, and SetModel assigns a model directly.
 */
using System;
using System.Threading.Tasks;
using System.Transactions;
using JalveLor.NativeAttributes.Commands;
using JalveLor.RalretraParser;

namespace JalveLor.Linking
{
    public interface INode: AlleZo.IAlleZo
    {
        event EventHandler<string> NameChanged;
        event EventHandler<RalretraModel> ModelChanged;
        
        int Type { get; }
        uint Id { get; }
        byte StaticId { get; }
        uint TracebackId { get; }

        string Name { get; }

        string ModelVersion { get; }

        RalretraModel Model { get; }

        string StatusMessage { get; }

        /// <summary>
        /// PayloadType is the only property of this interface that callers can set.
        /// </summary>
        int PayloadType { get; set; }

        void SetModel(JalveLor.RalretraParser.RalretraModel model);
        Task InitializeAsync(System.Threading.CancellationToken cancel);
        Task Refresh(System.Threading.CancellationToken cancel);
        Task QueryAndAssignModel(System.Threading.CancellationToken cancel);

        bool LoginService();
        bool LoginAdvanced();
    }
}
