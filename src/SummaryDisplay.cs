/*
 * Shows a floating summary over the diorama avatar whose index matches this display's, and shows
 * the skill-point and injury counts only when they are above zero. Awake starts the object
 * inactive. Init turns it on only when it finds a matching avatar that has character data. Update
 * then places it at the avatar's position, raised by offset, every frame.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class SummaryDisplay : MonoBehaviour
{
    public int index;
    public float offset;
    public Text nameLabel;

    private Avatar avatar;

    public GameObject injuryGroup;
    public Text injuryText;

    public GameObject skillGroup;
    public Text skillText;
    
    private void Awake()
    {
        gameObject.SetActive( false );

        if ( skillGroup )
        {
            skillGroup.SetActive( false );
        }

        if ( injuryGroup )
        {
            injuryGroup.SetActive( false );
        }
    }

    public void Init()
    {
        List<Avatar> avatars = DioramaCamera.FindAvatars();

        // The first avatar with a matching index is used.
        for ( int i = 0; i < avatars.Count; i++ )
        {
            if ( index == avatars[ i ].index )
            {
                avatar = avatars[ i ];
                break;
            }
        }

        // With no match or no data the display stays inactive, so Update does not run.
        if ( avatar )
        {
            CharacterData data = avatar.GetData();

            if ( data != null )
            {
                gameObject.SetActive( true );

                SetupSkillText( data );
                SetupInjuryText( data );
            }
        }
    }

    private void SetupSkillText( CharacterData data )
    {
        // Zero or fewer points leave the group hidden as Awake set it.
        if ( data.points > 0 )
        {
            if ( skillText )
            {
                skillText.text = data.points.ToString();
            }

            if ( skillGroup )
            {
                skillGroup.SetActive( true );
            }
        }
    }

    private void SetupInjuryText( CharacterData data )
    {
        // Zero or less leaves the injury group hidden as Awake set it.
        if ( data.injury > 0 )
        {
            if ( injuryText )
            {
                injuryText.text = data.injury.ToString();
            }

            if ( injuryGroup )
            {
                injuryGroup.SetActive( true );
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        Vector3 pos = avatar.transform.position;
        pos.y += offset;
        transform.position = pos;
    }
}
