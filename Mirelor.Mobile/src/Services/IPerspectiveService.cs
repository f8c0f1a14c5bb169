/*
 * Perspective contract to list perspectives, taking a callback typed for the raw response, and to
 * create, update or delete a perspective through ServiceResponse results.
 */
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using System;
using Mirelor.Mobile.Models;
using System.Collections.Generic;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Helpers;

namespace Mirelor.Mobile.Services
{
    public interface IPerspectiveService
    {
        Task<List<Perspective>> GetPerspectiveList(Action<ServiceResponse<PerspectiveData>> action);
        Task<ServiceResponse<CreatePerspectiveResponse>> CreatePerspective(PerspectiveParams createPerspectiveModel);
        Task<ServiceResponse<StringResponse>> UpdatePerspective(UpdatePerspectiveParams updatePerspectiveModel);
        /// <summary>
        /// Returns a plain string rather than a ServiceResponse, and takes the same
        /// PerspectiveParams as CreatePerspective.
        /// </summary>
        Task<string> InsertOfflinePerspectiveData(PerspectiveParams perspectiveModel);
        Task<ServiceResponse<DeletePerspectiveResponse>> DeletePerspective(string perspectiveId);
    }
}
