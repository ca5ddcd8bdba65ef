/*
 * Contract for getting the server's current UTC time asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Briteria.DataLogic
{
    public interface IUtCdate
    {
        Task<DateTime> GetUtCdate(Briteria.WebServiceBKGround.DeviceServiceClient deviceService = null);
    }
}
