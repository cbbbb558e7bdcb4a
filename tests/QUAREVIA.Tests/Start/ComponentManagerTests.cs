using System;
using System.Linq;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using Xunit;

namespace QUAREVIA.Tests.Start
{
    /// <summary>Bootstrap/stop: ComponentManager from the shipped QUAREVIA.config.</summary>
    [Collection("ComponentManager")]
    public class ComponentManagerTests
    {
        [Fact]
        public void LoadDefaultStartsEveryNamedComponentAndStopAndShutdownStopsThem()
        {
            // the library's own one-thread context, as at the program's start: the test before
            // left the thread-pool context that StopAndShutdown stops with
            Synchronizer.Context = null;
            ComponentManager.LoadDefault();
            try
            {
                Assert.True(ComponentManager.IsStarted);
                // The wire messages are registered: instrument metadata can be wrapped for sending.
                Assert.NotNull(SerializationFactory.NewSerializationObject((InstrumentMetadata)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(InstrumentMetadata))));
                // Every component the code resolves by name comes out of the configuration
                // (DeliverySpecification is optional: SessionManagerImpl asks IsComponentConfigured).
                var named = typeof(ILogger).Assembly.GetTypes()
                    .Where(t => t.IsInterface && t.IsDefined(typeof(ComponentNameAttribute), false))
                    .Select(t => new { Type = t, Name = ((ComponentNameAttribute)Attribute.GetCustomAttribute(t, typeof(ComponentNameAttribute))).Name })
                    .Where(c => c.Name != "DeliverySpecification")
                    .ToList();
                Assert.NotEmpty(named);
                foreach (var component in named)
                {
                    Assert.NotNull(ComponentManager.Container.Resolve(component.Type, component.Name));
                }
            }
            finally
            {
                ComponentManager.StopAndShutdown();
            }
            Assert.False(ComponentManager.IsStarted);
        }
    }
}
