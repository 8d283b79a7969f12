/*
 * Keeps a fixed table of bundle version records, each a label string and an index. One shared
 * instance lists them all in history and uses the 1.0 record as current. Static members return
 * that current record and a fixed Android version code of 43 without building an instance.
 */
using System.Collections;

public class TrackedBundleVersion
{
	public static readonly string bundleIdentifier = "com.obvabex.gnomes";

	public static readonly TrackedBundleVersionInfo Version_1_3 = new TrackedBundleVersionInfo( "1.3", 0 );
	public static readonly TrackedBundleVersionInfo Version_1_4 = new TrackedBundleVersionInfo( "1.4", 1 );
	public static readonly TrackedBundleVersionInfo Version_1_7 = new TrackedBundleVersionInfo( "1.7", 2 );
	public static readonly TrackedBundleVersionInfo Version_1_8 = new TrackedBundleVersionInfo( "1.8", 3 );
	public static readonly TrackedBundleVersionInfo Version_2_0 = new TrackedBundleVersionInfo( "2.0", 4 );
	public static readonly TrackedBundleVersionInfo Version_2_5 = new TrackedBundleVersionInfo( "2.5", 5 );
	/// <summary>
	/// Indices follow declaration order, not the numeric order of the labels: 2.5 has index 5 while
	/// 2.1 has 6, and 1.0 comes last with 10.
	/// </summary>
	public static readonly TrackedBundleVersionInfo Version_2_1 = new TrackedBundleVersionInfo( "2.1", 6 );
	public static readonly TrackedBundleVersionInfo Version_2_2 = new TrackedBundleVersionInfo( "2.2", 7 );
	public static readonly TrackedBundleVersionInfo Version_0   = new TrackedBundleVersionInfo( "0", 8 );
	public static readonly TrackedBundleVersionInfo Version_2_3 = new TrackedBundleVersionInfo( "2.3", 9 );
	public static readonly TrackedBundleVersionInfo Version_1_0 = new TrackedBundleVersionInfo( "1.0", 10 );

	public System.Collections.ArrayList history = new System.Collections.ArrayList();
	public TrackedBundleVersionInfo current = Version_1_0;

	public TrackedBundleVersion()
	{
		// History is filled in index order, 0 through 10, so a record's index matches its position
		// in this list.
		history.Add( Version_1_3);
		history.Add( Version_1_4);
		history.Add( Version_1_7);
		history.Add( Version_1_8);
		history.Add( Version_2_0);
		history.Add( Version_2_5);
		history.Add( Version_2_1);
		history.Add( Version_2_2);
		history.Add( Version_0);
		history.Add( Version_2_3);
		history.Add( Version_1_0);
	}

	/// <summary>
	/// Declared after the version fields, so static initialization has already set them by the time
	/// this constructor fills history.
	/// </summary>
	public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();
	public static TrackedBundleVersionInfo Current { get { return Instance.current; } }
	public static int CurrentAndroidBundleVersionCode { get { return 43; } }
}
