/*
 * Entity Framework Core database context with no entity sets, configured only by injected options.
 */
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel
{
    public class HealthyPlusContext : DbContext
    {
        public HealthyPlusContext(DbContextOptions<HealthyPlusContext> options) : base(options)
        {
        }
    }
}
