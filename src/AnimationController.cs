/*
 * Switches the attached Animator between run, slide, jump and death by writing 1 to 4 into its
 * AnimState integer parameter.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour
{

    private Animator anim;
    // Use this for initialization
    void Start()
    {
        // Cached only here, so calling any action method before Start runs hits a null reference.
        anim = gameObject.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Run()
    {
        anim.SetInteger("AnimState", 1);
    }

    public void Jump()
    {
        anim.SetInteger("AnimState", 3);
    }
    public void slide()
    {
        anim.SetInteger("AnimState", 2);
    }

    public void Death()
    {
        anim.SetInteger("AnimState", 4);
    }
}
