/*
 * Customer contract that returns the customer list and takes a callback typed for a
 * ServiceResponse of customers with instances; haveInstance defaults to false.
 */
using System.Threading.Tasks;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.DependencyServices;
using System;
using System.Collections.Generic;
using IO.Swagger.Api;
using System.Net.Http;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Mirelor.Mobile.Services.Database;

namespace Mirelor.Mobile.Services
{
    public interface ICustomerService
    {
        Task<List<CustomerDataResponse>> GetCustomersList(Action<ServiceResponse<CustomerWithInstancesDataResponse>> action, bool haveInstance = false);
    }
}
