/*
 * Declares one asynchronous call that builds a PrimaryKeyChange for a transfer in the chosen
 * direction.
 */
using PantheonApi.Managers.Pantheon.Models;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
   public interface IPrimaryKeyChangeService
   {
      Task<PrimaryKeyChange> GeneratePrimaryKeyChange(SourceTransfer sourceTransfer, bool centralToLocal);
    }
}
