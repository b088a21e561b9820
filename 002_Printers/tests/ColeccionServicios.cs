/*
 * Groups the "Servicios" test classes so they share one Servicios instance, built once and
 * disposed when they finish.
 */
using Xunit;

namespace Printers.Tests
{
    [CollectionDefinition("Servicios")]
    public class ColeccionServicios : ICollectionFixture<Servicios>
    {
    }
}
