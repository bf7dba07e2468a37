/*
 * Hosts UploaderService on a local named pipe without transport security, raises buffer and
 * message limits to int.MaxValue, and adds a metadata exchange endpoint at "mex".
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    public class UploaderServiceHost : ServiceHost
    {
        public const String ADDRESS = "net.pipe://localhost/SelsaRix/UploaderService";
        /// <summary>
        /// The empty relative address puts the service endpoint at ADDRESS itself.
        /// </summary>
        public UploaderServiceHost()
            : base(typeof(UploaderService), new Uri(ADDRESS))
        {
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            AddServiceEndpoint(typeof(IUploaderService), binding, string.Empty);
            // An existing metadata behavior is reused; HTTP GET stays off because only pipe
            // endpoints exist.
            ServiceMetadataBehavior metadataBehavior = this.Description.Behaviors.Find<ServiceMetadataBehavior>();
            if (metadataBehavior == null)
                metadataBehavior = new ServiceMetadataBehavior();
            metadataBehavior.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
            metadataBehavior.HttpGetEnabled = false;
            if (!this.Description.Behaviors.Contains(typeof(ServiceMetadataBehavior)))
                this.Description.Behaviors.Add(metadataBehavior);
            AddServiceEndpoint(ServiceMetadataBehavior.MexContractName, MetadataExchangeBindings.CreateMexNamedPipeBinding(), "mex");

            // These calls run both services' static initialization, which restores and starts
            // uploading.
            UploaderService.Init();
            RestApiUploaderService.Init();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
        }
    }

}
