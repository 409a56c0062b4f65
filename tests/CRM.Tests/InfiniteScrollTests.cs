using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using Xunit;

namespace CRM.Tests
{
    public class InfiniteScrollTests
    {
        static InfiniteScrollTests() => Forms.Init(null, null);

        [Fact]
        public async Task LastRowAppearingLoadsNextPageUntilShortPageAndReplaceStartsAgain()
        {
            var rows = Enumerable.Range(0, 5).ToList();
            var offsets = new List<int>();
            var list = new InfiniteScrollCollection<int> { PageSize = 2 };
            list.OnLoadMore = () =>
            {
                offsets.Add(list.Count);
                return Task.FromResult(rows.Skip(list.Count).Take(list.PageSize));
            };
            var listView = new ListView { ItemsSource = list };
            listView.Behaviors.Add(new InfiniteScrollBehavior());
            void Appear(int row) => listView.SendCellAppearing(new TextCell { BindingContext = row });

            await list.LoadMoreAsync();
            Appear(0);
            Assert.Equal(new[] { 0, 1 }, list);
            Appear(1);
            Appear(3);
            Assert.Equal(rows, list);
            Assert.False(list.ShouldLoadMore);
            Appear(4);
            await list.LoadMoreAsync();
            Assert.Equal(new[] { 0, 2, 4 }, offsets);

            await list.ReplaceAsync();
            Assert.Equal(new[] { 0, 1 }, list);
            Assert.True(list.ShouldLoadMore);
        }
    }
}
