/*
 * Infinite-scroll contracts: a factory builds an observable collection fed by a two-int data
 * function, with a default page size of 10.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Radio.App.Plugins.InfiniteScroll
{
    public interface IIncrementalCollectionFactory
    {
        ObservableCollection<T> GetCollection<T>(Func<int,int,Task<ObservableCollection<T>>> sourceDataFunc, int defaultPageSize = 10);
    }

    public interface ICoreSupportIncrementalLoading
    {
        Task LoadMoreItemsAsync();
    }
}
