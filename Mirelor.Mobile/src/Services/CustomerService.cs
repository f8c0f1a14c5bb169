/*
 * Serves the customer list, each customer carrying its instances, from the local SQLite cache, and
 * refreshes that cache from the customer API. GetCustomersList reads the cache first; when it has
 * rows they are returned at once, and a connected device also starts an unawaited API refresh.
 * When the cache is empty, the refresh is awaited and the cache is read again. A refresh shows the
 * tabs loader and replaces both tables with the API data on success. It then hands the API
 * response to the caller's callback, whether that response is a success or an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Views.Screens;
using IO.Swagger.Api;
using I = IO.Swagger.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Mirelor.Mobile.Services
{
    public class CustomerService : ICustomerService
    {
        ICustomerApi _customerApi;
        IDbService<CustomerDataResponse> _customerDbService;
        IDbService<InstanceDataResponse> _instancesDbService;

        public CustomerService(ICustomerApi customerApi, IDbService<CustomerDataResponse> customerDbService, IDbService<InstanceDataResponse> instancesDbService)
        {
            _customerApi = customerApi;
            _customerDbService = customerDbService;
            _instancesDbService = instancesDbService;
        }

        /// <summary>
        /// api call or getting all customers list
        /// </summary>
        /// <returns></returns>
        public async Task<List<CustomerDataResponse>> GetCustomersList(Action<ServiceResponse<CustomerWithInstancesDataResponse>> action, bool haveInstance = false)
        {
            // Cached customers come back with Instances filled by matching UID_Customer, because
            // customers and instances are stored in separate tables.
            var customersList = await GetOfflineCustomers();
            if (customersList.Any())
            {
                if (CheckConnectivity.IsConnected())
                {
                    // refresh customer data from the api in the background
                    GetAPICustomerAndInsertOffline(action);
                }
                // Returns before the unawaited refresh ends, so newer data arrives only through
                // the callback, and exceptions from that task are not observed here.
                return customersList;
            }
            else
            {
                await GetAPICustomerAndInsertOffline(action);
            }
            // Re-reads the cache after the awaited refresh; if the API call failed, the cache is
            // still empty, this returns an empty list and the callback receives the error
            // response.
            return await GetOfflineCustomers();

        }

        private async Task GetAPICustomerAndInsertOffline(Action<ServiceResponse<CustomerWithInstancesDataResponse>> action)
        {
            // ShowLoader is a static callback that may be unset, in which case the
            // null-conditional call does nothing.
            TabsView.ShowLoader?.Invoke(true);
            var responseAPICustomer = await GetCustomersFromAPI();
            // Only a successful response carrying data replaces the cache; on failure the existing
            // rows stay.
            if (responseAPICustomer.isSuccess && responseAPICustomer.data != null)
            {
                await InsertOfflineCustomers(responseAPICustomer.data.Customer);
            }
            TabsView.ShowLoader?.Invoke(false);
            if (responseAPICustomer != null)
                action.Invoke(responseAPICustomer);
        }

        private async Task<ServiceResponse<CustomerWithInstancesDataResponse>> GetCustomersFromAPI()
        {
            try
            {
                var response = await _customerApi.GetCustomerAsync();
                return JsonConvert.DeserializeObject<ServiceResponse<CustomerWithInstancesDataResponse>>(response.ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<CustomerWithInstancesDataResponse>(e);
            }
        }



        /// <summary>
        /// geting offline data from sqlite database
        /// </summary>
        /// <returns></returns>
        private async Task<List<CustomerDataResponse>> GetOfflineCustomers()
        {
            // Both tables are loaded in full and instances are matched in memory; an exception
            // while matching is logged and the list is still returned with whatever Instances were
            // set before it.
            var customersList = await _customerDbService.GetAsync();
            var instancesList = await _instancesDbService.GetAsync();
            try
            {
                foreach (var customer in customersList)
                {
                    customer.Instances = instancesList.Where(t => t.UID_Customer.Equals(customer.UID_Customer)).ToList();
                }
            }
            catch (Exception e)
            {
                ErrorHelper.Write(e);
            }
            return customersList;
        }

        /// <summary>
        /// inserting or updating offline data into the sqlite database
        /// </summary>
        /// <param name="customerDataResponses"></param>
        private async Task<List<CustomerDataResponse>> InsertOfflineCustomers(List<CustomerDataResponse> customerDataResponses)
        {
            // Both tables are emptied first, in parallel, so customers and instances missing from
            // the new response do not survive; this delete is outside the try, so its errors
            // propagate to the caller.
            await Task.WhenAll(_instancesDbService.DeleteAllAsync(), _customerDbService.DeleteAllAsync());
            try
            {
                foreach (var customerData in customerDataResponses)
                {
                    if (await _customerDbService.GetAsync(customerData.UID_Customer) != null)
                    {
                        await _customerDbService.UpdateAsync(customerData);
                        foreach (var instance in customerData.Instances)
                        {
                            // When the instance exists, its row is updated from the response.
                            var savedInstance = await _instancesDbService.GetAsync(instance.UID_Instance);
                            if (savedInstance != null)
                                await _instancesDbService.UpdateAsync(instance);
                            else
                                await _instancesDbService.InsertAsync(instance);
                        }
                    }

                    else
                    {
                        await _customerDbService.InsertAsync(customerData);
                        foreach (var instance in customerData.Instances)
                        {
                            await _instancesDbService.InsertAsync(instance);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure partway through is logged and ends the loop, leaving the tables with
                // only the rows written so far.
                ErrorHelper.Write(e);
            }
            // Returns a fresh read of the customer table without Instances attached; the only
            // caller, GetAPICustomerAndInsertOffline, ignores it.
            return await _customerDbService.GetAsync();
        }
    }
}
