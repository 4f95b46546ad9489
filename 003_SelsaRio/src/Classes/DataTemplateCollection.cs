using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace SelsaRio.Classes;

/// <summary>
/// Observable list that shows one page of Collection at a time. With no page size it mirrors the
/// whole collection and CurrentPage stays -1.
/// </summary>
public class DataTemplateCollection<TSource> : ObservableCollection<TSource> where TSource : class
{
	/// <summary>
	/// Page size supplied by the constructor.
	/// </summary>
	int? PageSize { get; }


	/// <summary>
	/// Maximum number of pages.
	/// </summary>
	int MaxPages
	{
		get
		{
			if (PageSize is null)
				return int.MaxValue;

			int count = Collection.Count();
			int pageSize = (int)PageSize;

			if (count == pageSize)
				return 1;

			// cannot calculate last page without manual iteration
			int pages;
			// Each page has PageSize slots, and two of them are kept for the previous/next buttons
			// except at the ends. Example: PageSize 6 and 10 items gives 6 < 10, then 12 - 2 = 10,
			// so 2 pages.
			for (pages = 1; pageSize * pages - (pages - 1) * 2 < count; pages++) { }

			return pages;
		}
	}


	/// <summary>
	/// Current page.
	/// </summary>
	public int CurrentPage { get; private set; } = -1;

	/// <summary>
	/// Collection supplied by the constructor.
	/// </summary>
	IEnumerable<TSource> Collection { get; }

	/// <summary>
	/// All items of the collection, whatever the current page.
	/// </summary>
	public IReadOnlyList<TSource> ItemsSource => Collection.ToList();


	/// <summary>
	/// Goes to the next page, if available.
	/// </summary>
	public void NextPage() => SetPage(CurrentPage + 1);

	/// <summary>
	/// Goes to the previous page, if availabe.
	/// </summary>
	public void PreviousPage() => SetPage(CurrentPage - 1);



	/// <summary>
	/// Loads a specific page, if the page size was supplied by the constructor.
	/// </summary>
	/// <param name="page">Page to go to.</param>
	public void SetPage(int page)
	{
		// Exceptions stop here and are not passed to the caller.
		try
		{
			//No page, use the whole collection
			if (PageSize is null)
			{
				Items.Clear();
				foreach (TSource item in Collection)
					Items.Add(item);
				NotifyChange();
				return;
			}

			//Page number is out of range
			if (page < 0)
				page = 0;
			if (page > MaxPages - 1)
				page = MaxPages - 1;
			// CurrentPage starts at -1 so that the first SetPage(0) is not skipped here.
			if (page == CurrentPage)
				return;

			CurrentPage = page;

			//Define skip and take count
			int skip = page * (PageSize - 2) ?? 0;
			// Page 0 takes one extra item, so later pages skip one more. With PageSize 6 and 10
			// items, page 0 shows items 0–4 plus Next, and page 1 starts at item 5 and takes 5
			// plus Previous.
			int take = (PageSize - 2) ?? 0;

			//Apply overlap
			if (page == 0)
				take++;
			else
				skip++;

			//Last page, take extra overlap
			if (page == MaxPages - 1)
				take++;

			IEnumerable<TSource> subList = Collection.Skip(skip).Take(take);

			// Items is changed directly, so no per-item events are raised. The single Reset in
			// NotifyChange refreshes bound views.
			Items.Clear();
			foreach (TSource i in subList)
				Items.Add(i);

			//Check if the items are list of MenuDataTemplate
			if (typeof(TSource) == typeof(MenuDataTemplate))
			{
				//Insert previous and next buttons depending on current page

				bool showPrevious = page > 0;
				bool showNext = page < MaxPages - 1;

				// The cast to TSource succeeds only because TSource was checked to be
				// MenuDataTemplate.
				if (showPrevious)
					Items.Insert(0, new MenuDataTemplate(MenuDataTemplate.ItemTypes.PreviousPage) as TSource);

				if (showNext)
					Items.Add(new MenuDataTemplate(MenuDataTemplate.ItemTypes.NextPage) as TSource);
			}

			NotifyChange();
		}
		catch (Exception)
		{

		}
	}



	public void NotifyChange()
	{
		OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
			System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
	}



	/// <summary>
	/// Creates an empty collection; the task is not read.
	/// </summary>
	public DataTemplateCollection(Task<List<MenuDataTemplate>> task)
	{
	}

	/// <summary>
	/// Creates a paginating collection without page breaks.
	/// </summary>
	/// <param name="collection">Collection to paginate.</param>
	public DataTemplateCollection(IEnumerable<TSource> collection)
		: this(collection, null)
	{ }

	/// <summary>
	/// Creates a paginating collection with page breaks.
	/// </summary>
	/// <param name="collection">Collection to paginate.</param>
	/// <param name="pageSize">Page size for the collection.</param>
	public DataTemplateCollection(IEnumerable<TSource> collection, int pageSize)
		: this(collection, (int?)pageSize)
	{ }

	DataTemplateCollection(IEnumerable<TSource> collection, int? pageSize)
	{
		// A null collection is treated as empty.
		Collection = collection ?? Enumerable.Empty<TSource>();
		PageSize = pageSize;
		SetPage(0);
	}
}
