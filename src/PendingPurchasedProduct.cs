/*
 * Queues purchased products and shows their coin and gem payouts one at a time. Add pushes a clone
 * of each product onto a stack. Each call to ProcessPendingPurchaseAnimation takes the top
 * product's next unpaid payout, swaps the shown sprite and stores its amount and cash type, which
 * callers read through CurrentAmount and CashType. It then zeroes that quantity on the clone, so
 * the next call moves on, and once nothing is left the product is popped and false is returned.
 * Tap and Reveal only drive the Animator, and Reveal opens only while items are waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PendingPurchasedProduct : MonoBehaviour
{
	[SerializeField]
	private Image productImage;
	[SerializeField]
	private Animator productAnimator;
	[SerializeField]
	private AudioSource productAudio;
	[SerializeField]
	private ParticleSystem onTapParticles;
	/// <summary>
	/// Last in, first out: the most recently added product is processed first. Entries are the
	/// clones made in Add, and their quantity fields are zeroed here as payouts are used up.
	/// </summary>
	private Stack<ProductInfo> pendingProductsForAnimation = new Stack<ProductInfo>();

	private int currentPendingAmount;
	private CashType currentPendingCashType;

	public AudioSource AudioSource { get { return productAudio; } }
	public Vector2 Position { get { return productImage.rectTransform.anchoredPosition; } }
	public int CurrentAmount { get { return currentPendingAmount; } }
	public CashType CashType { get { return currentPendingCashType; } }
	public bool HasItems { get { return pendingProductsForAnimation.Count > 0; } }

	private void OnEnable()
	{
		onTapParticles.Play();
	}

	public void Add(ProductInfo product)
	{
		// The duplicate check compares against the stored clones, so whether re-adding a product
		// is skipped depends on how ProductInfo defines equality.
		if (!pendingProductsForAnimation.Contains(product))
		{
			pendingProductsForAnimation.Push(product.Clone());
		}
	}

	public void Tap()
	{
		// Stopping before playing restarts the particle system, so each tap fires a fresh burst
		// even if the last one is still running.
		onTapParticles.Stop();
		onTapParticles.Play();
		productAnimator.SetTrigger("OnTap");
	}

	public void Reveal(bool state)
	{
		// Opening needs at least one pending product, so Reveal(true) on an empty stack does
		// nothing; closing is always applied.
		if (state && HasItems)
		{
			productAnimator.SetBool("Reveal", state);
		}
		else if (!state)
		{
			productAnimator.SetBool("Reveal", state);
		}
	}

	/// <summary>
	/// Returns true when a payout was prepared for display. Returns false when the stack was empty
	/// or the top product had nothing left and was popped, so false does not mean empty and callers
	/// should check HasItems. Example: a special offer with 100 gold and 5 gems returns true with
	/// 100 Coins, then true with 5 Gems, then pops it and returns false.
	/// </summary>
	public bool ProcessPendingPurchaseAnimation()
	{
		if (!HasItems)
		{
			return false;
		}

		ProductInfo currentProduct = pendingProductsForAnimation.Peek();
		// Special offers are detected through ePurchaseType, while the other branch chooses coins
		// or gems through purchaseType.
		bool isSpecialOfferPack = currentProduct.ePurchaseType == ProductInfo.PurchaseType.SPECIAL_OFFER;

		if (isSpecialOfferPack)
		{
			if (currentProduct.goldSubItemQuantity > 0)
			{
				PrepareCashValues(currentProduct.goldSubItemQuantity, CashType.Coins, s => s.name.Equals(currentProduct.goldSubItemImageId));
				currentProduct.goldSubItemQuantity = 0;
				return true;
			}
			else if (currentProduct.gemsSubItemQuantity > 0)
			{
				PrepareCashValues(currentProduct.gemsSubItemQuantity, CashType.Gems, s => s.name.Equals(currentProduct.gemsSubItemImageId));
				currentProduct.gemsSubItemQuantity = 0;
				return true;
			}
			else
			{
				pendingProductsForAnimation.Pop();
				return false;
			}
		}
		else
		{
			if (currentProduct.quantity > 0)
			{
				if (currentProduct.purchaseType == ProductInfo.PurchaseType.GOLD)
				{
					// The sprite name is "gold_" plus the id unchanged; the gems branch lowercases
					// the id first.
					PrepareCashValues(currentProduct.quantity, CashType.Coins, s => s.name.Equals("gold_" + currentProduct.id));
					currentProduct.quantity = 0;
					return true;
				}
				else if (currentProduct.purchaseType == ProductInfo.PurchaseType.DIAMOND)
				{
					PrepareCashValues(currentProduct.quantity, CashType.Gems, s => s.name.Equals("gems_" + currentProduct.id.ToLower()));
					currentProduct.quantity = 0;
					return true;
				}
				else
				{
					// A product with a quantity but neither GOLD nor DIAMOND type is dropped
					// without being shown.
					pendingProductsForAnimation.Pop();
					return false;
				}
			}
			else
			{
				pendingProductsForAnimation.Pop();
				return false;
			}
		}
	}

	private void PrepareCashValues(int amount, CashType cashType, Func<Sprite, bool> lookupMethod)
	{
		// Single throws if no sprite matches or if more than one does, so each lookup name must
		// match exactly one entry in StoreSprites.
		productImage.sprite = StoreItem.StoreSprites.Single(lookupMethod);
		currentPendingAmount = amount;
		currentPendingCashType = cashType;
	}
}
