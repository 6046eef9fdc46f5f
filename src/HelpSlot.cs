/*
 * Shows help topics chosen by menu toggles and pages through each topic. Initialize turns on the
 * toggle for a 1-based number. OnHelpMenu hides the old topic's pages and finds the HelpPage whose
 * name equals the toggle's object name. It then shows that topic's first page and the paging
 * controls. OnPrevPage and OnNextPage swap the visible page and refresh the buttons and the "n /
 * total" label.
 */
using UnityEngine;

public class HelpSlot : MonoBehaviour
{
	public UIToggle[] MenusToggle;
	public UILabel pageCount;
	public GameObject prevPageButton;
	public GameObject nextPageButton;
	public HelpPage[] helpPages;

	protected GameObject[] pages = null;
	protected int currentPageCount = 0;

	public void Initialize(int number)
	{
		// A number larger than the toggle count is ignored. Number 2 selects MenusToggle[1].
		if(MenusToggle.Length < number) return;

		int SelectNum = number - 1;

		// A toggle that is already on is refreshed by calling OnHelpMenu directly.
		if( MenusToggle[SelectNum].value == false )
		{
			MenusToggle[SelectNum].value = true;
		}
		else
		{
			OnHelpMenu (MenusToggle[SelectNum]);
		}
	}

	public void OnHelpMenu(UIToggle toggle)
	{
		// Only the toggle being turned on does any work; the one being turned off is ignored.
		if(toggle.value)
		{
			if(pages != null)
			{
				foreach(GameObject obj in pages)
				{
					if(obj != null)
						obj.SetActive(false);
				}
			}
			
			pages = null;
			currentPageCount = 0;
			
			
			foreach(HelpPage helpPage in helpPages)
			{
				// The topic is matched by object name, so the HelpPage and its toggle have to
				// share the same name.
				if(helpPage.name == toggle.gameObject.name)
				{
					helpPage.gameObject.SetActive(true);
					pages = helpPage.pages;
					break;
				}
			}
		
			if(pages != null)
			{
				// Each topic always opens on page one. Without a matching name, pages stays null
				// and nothing is shown.
				pages[0].SetActive(true);

				if(pages.Length > 1)
				{
					prevPageButton.SetActive(false);
					nextPageButton.SetActive(true);
					
					this.UpdateCurrentPageCount();
				}
				else
				{
					prevPageButton.SetActive(false);
					nextPageButton.SetActive(false);
					pageCount.gameObject.SetActive(false);					
				}
			}
		}
	}

	void UpdateCurrentPageCount()
	{
		pageCount.gameObject.SetActive(true);
		// For example, index 0 of 3 pages shows "1 / 3".
		pageCount.text = (currentPageCount+1).ToString()+" / "+pages.Length.ToString();
	}

	void UpdateSetPageButton()
	{
		if(nextPageButton != null )
		{
			// The next button stays visible until the last page, so with 3 pages it hides at index
			// 2.
			if(currentPageCount < pages.Length-1)
			{
				nextPageButton.SetActive(true);
			}
			else
			{
				nextPageButton.SetActive(false);
			}
		}
		
		if(prevPageButton != null)
		{
			if(currentPageCount > 0 )
			{
				prevPageButton.SetActive(true);
			}
			else
			{
				prevPageButton.SetActive(false);
			}
		}		
	}

	public void OnPrevPage()
	{
		// Relies on the prev button being hidden on the first page, which keeps the index from
		// going below 0.
		pages[currentPageCount].SetActive(false);
		pages[--currentPageCount].SetActive(true);
		
		this.UpdateSetPageButton();
		this.UpdateCurrentPageCount();
	}

	public void OnNextPage()
	{
		pages[currentPageCount].SetActive(false);
		// Relies on the next button being hidden on the last page, which keeps the index inside
		// pages.
		pages[++currentPageCount].SetActive(true);

		this.UpdateSetPageButton();
		this.UpdateCurrentPageCount();
	}
}
