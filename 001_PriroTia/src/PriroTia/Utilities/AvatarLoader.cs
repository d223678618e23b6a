using System;
using System.Collections.Concurrent;
using System.Net.Http;
using UnityEngine;

namespace PriroTia.Utilities;

/// <summary>Where an avatar stands: still downloading, ready to use, or not to be had.</summary>
public enum AvatarStatus { Pending, Ready, Failed }

public static class AvatarLoader
{
	// Images get resampled to a square of this size.
	private const int TARGET_SIZE = 96;

	// The badge is drawn into the corner of every resampled image.
	// A fraction of the image, not a fixed size - the image is resampled to
	// a fixed square before the badge is applied, so this reads as the same
	// portion of the image whatever the size of the source.
	private const float BADGE_SIZE = 0.4f;

	private class Entry
	{
		public volatile byte[] Data;
		public string Badge;
		public Sprite Sprite;
		/// <summary>
		/// Volatile because the download task writes these off the main thread while TryGet reads
		/// them on it.
		/// </summary>
		public volatile LoadState State = LoadState.Downloading;
	}

	private enum LoadState { Downloading, Ready, Failed }

	private static readonly ConcurrentDictionary<string, Entry> m_cache = new();
	private static readonly HttpClient m_http = new()
	{
		Timeout = TimeSpan.FromSeconds(10),
	};

	// url: the image to download, or null.
	// baseAsset: the embedded image to use instead of url, or null if there is
	//            no fallback. The two null cases ask for different outcomes:
	//            no url but a baseAsset means 'use the fallback',
	//            no url and no baseAsset means 'never going to load, give up'.
	public static AvatarStatus TryGet(string url, string baseAsset, string badgeAsset, out Sprite sprite)
	{
		sprite = null;
		bool twitch = !string.IsNullOrEmpty(url);

		if (!twitch && string.IsNullOrEmpty(baseAsset)) return AvatarStatus.Failed;

		string key = (twitch ? url : "asset:" + baseAsset) + "|" + badgeAsset;

		// The key joins the source and the badge, so the same image with two different badges gets
		// two entries and two textures.
		var entry = m_cache.GetOrAdd(key, _ => CreateEntry(url, baseAsset, badgeAsset));

		switch (entry.State)
		{
			case LoadState.Downloading:
				return AvatarStatus.Pending;

			case LoadState.Failed:
				// Asset-based entries are dropped so the next call tries
				// again; a failed download stays failed for the session.
				if (!twitch)
				{
					// Removed only when no url was given; a url entry stays cached as Failed and
					// every later call returns Failed without downloading again.
					m_cache.TryRemove(key, out _);
				}

				return AvatarStatus.Failed;
		}

		// Decoded lazily on first use and reused - one Texture2D per avatar per
		// session.
		if (entry.Sprite == null)
		{
			// Runs on the calling thread, since creating textures and sprites is Unity API work.
			// Data is written by the download task before State becomes Ready, so it is set by the
			// time this is reached.
			entry.Sprite = Decode(entry.Data, entry.Badge);
			if (entry.Sprite == null)
			{
				entry.State = LoadState.Failed;
				return AvatarStatus.Failed;
			}
		}

		sprite = entry.Sprite;
		return AvatarStatus.Ready;
	}

	private static Entry CreateEntry(string url, string baseAsset, string badgeAsset)
	{
		var entry = new Entry { Badge = badgeAsset };

		if (string.IsNullOrEmpty(url))
		{
			entry.Data = ModAssets.TryRead(baseAsset);
			// Resolved synchronously, so an asset entry never reports Pending.
			entry.State = entry.Data != null ? LoadState.Ready : LoadState.Failed;
			return entry;
		}

		// Deliberately off-Unity-thread: a 10s download must never stall a frame.
		_ = System.Threading.Tasks.Task.Run(async () =>
		{
			try
			{
				entry.Data = await m_http.GetByteArrayAsync(url).ConfigureAwait(false);
				// An empty response counts as a failure, the same as an exception.
				entry.State = entry.Data is { Length: > 0 } ? LoadState.Ready : LoadState.Failed;
			}
			catch (Exception e)
			{
				PriroTiaMod.LogDebug($"avatar download failed for {url}: {e.Message}");
				entry.State = LoadState.Failed;
			}
		});
		return entry;
	}

	private static Sprite Decode(byte[] data, string badgeAsset)
	{
		var raw = new Texture2D(2, 2, TextureFormat.RGBA32, false);

		if (!ImageConversion.LoadImage(raw, data))
		{
			UnityEngine.Object.Destroy(raw);
			return null;
		}

		var texture = Resample(raw, TARGET_SIZE);
		UnityEngine.Object.Destroy(raw);

		// Before the sprite is created - the badge is baked into the
		// texture's own pixels, so it has to be in place first.
		ApplyBadge(texture, badgeAsset);

		var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);

		// Keeps the sprite out of scene unloads; it lives as long as its cache entry.
		sprite.hideFlags = HideFlags.HideAndDontSave;
		return sprite;
	}

	// Draws the badge into the target's bottom-right corner.
	private static void ApplyBadge(Texture2D target, string badgeAsset)
	{
		byte[] data = ModAssets.TryRead(badgeAsset);
		if (data == null) return;

		var badge = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		if (!ImageConversion.LoadImage(badge, data))
		{
			UnityEngine.Object.Destroy(badge);
			return;
		}

		// At least one pixel wide. At the 96 target this is round(38.4) = 38 pixels.
		int size = Mathf.Max(1, Mathf.RoundToInt(target.width * BADGE_SIZE));
		int offsetX = target.width - size;

		// Nearly transparent badge pixels are skipped; the rest are
		// alpha-blended over the target's own pixels.
		for (int y = 0; y < size; y++)
		{
			// Nearest-neighbour index into the badge, scaled to the drawn size; integer division
			// keeps it below badge.height.
			int by = y * badge.height / size;
			for (int x = 0; x < size; x++)
			{
				int bx = x * badge.width / size;
				var src = badge.GetPixel(bx, by);
				if (src.a <= 0.01f) continue;

				var dst = target.GetPixel(offsetX + x, y);
				target.SetPixel(offsetX + x, y, Color.Lerp(dst, src, src.a));
			}
		}

		// SetPixel changes only the CPU copy; Apply uploads it before the sprite uses the texture.
		target.Apply();
		UnityEngine.Object.Destroy(badge);
	}

	// Fits the source into a square, centred, and pads the shorter axis
	// with transparent pixels.
	private static Texture2D Resample(Texture2D source, int size)
	{
		var target = new Texture2D(size, size, TextureFormat.RGBA32, false)
		{
			filterMode = FilterMode.Point,
			wrapMode = TextureWrapMode.Clamp,
			hideFlags = HideFlags.HideAndDontSave,
		};

		// The larger side is the square's edge, so the whole source fits and only the shorter axis
		// is padded. A 200x100 source gives min 200 and offsetY 50: rows map 200/96 source pixels
		// per target pixel, and the 50-row bands above and below come out transparent.
		int min = Math.Max(source.width, source.height);
		int offsetX = (min - source.width) / 2;
		int offsetY = (min - source.height) / 2;

		for (int y = 0; y < size; y++)
		{
			int srcY = y * min / size - offsetY;

			for (int x = 0; x < size; x++)
			{
				int srcX = x * min / size - offsetX;

				bool inside = srcX >= 0 && srcX < source.width && srcY >= 0 && srcY < source.height;
				target.SetPixel(x, y, inside ? source.GetPixel(srcX, srcY) : Color.clear);
			}
		}

		target.Apply();
		return target;
	}
}
