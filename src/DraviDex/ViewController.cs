/*
 * Drives a sign-in panel that slides on and off screen, with one layout for portrait and one for
 * landscape. Each frame Update runs three steps in order: Raycast turns a completed tap on a
 * Button into a command for DoAction, UpdateParam copies keyboard text into the name and password
 * fields and refreshes their labels, and UpdatePosition moves the panel, shows the enabled sign-in
 * options and stacks the visible rows. Open and Close set the flag that decides whether the panel
 * slides in or out. Most commands are handed to the shared GG instance. AlignAds stacks the ad
 * rows the same way, but only when called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace DraviDex
{
    public class ViewController : MonoBehaviour
    {
        /// <summary>
        /// Raw typed values; while empty, UpdateParam shows a placeholder label instead.
        /// </summary>
        public string input_name = string.Empty;
        public string input_pwd = string.Empty;
        public Camera cam;
        public Transform slider;
        /// <summary>
        /// One layout per orientation: index 0 is used in portrait, index 1 otherwise, as chosen by
        /// isPortrait.
        /// </summary>
        public MenuItem[] menu_item;
        public GameObject exit_btn;
        public GameObject exit_btn2;
        public GameObject anchor_r;
        public InputState input_state;
        /// <summary>
        /// Last keyboard opened by DoAction; it stays null until an edit command first runs, so
        /// UpdateParam copies nothing before then.
        /// </summary>
        protected TouchScreenKeyboard keyboard;
        protected bool isOpen = false;
        protected string status_text;
        /// <summary>
        /// Separators indexed like menu_item, shown only when name-and-password sign-in is offered
        /// alongside another option.
        /// </summary>
        public GameObject[] or;

        // SHOW/HIDE OBJECT
        public bool show_sso;
        /// <summary>
        /// These flags, with show_sso above, are applied to the rows by UpdatePosition every frame,
        /// so changing them takes effect on the next frame.
        /// </summary>
        public bool show_fb;
        public bool show_guest;
        public GameObject scene_guest;
        /// <summary>
        /// Command of the Button under the finger when the touch began; a tap fires only if it ends
        /// on a Button with the same command.
        /// </summary>
        protected string touch_cache;

        // AD VIEW CONTROLLER
        public Transform ad_slider;
        /// <summary>
        /// Rows stacked by AlignAds relative to ad_slider.
        /// </summary>
        public ViewItem[] ads_view_item;

        public bool is_ad_open;
        public bool is_gg_ad_wall_open;
        public bool term_of_service_shown;
        public GameObject term_of_service;

        /// <summary>
        /// Objects of one orientation's layout; parent is the root that UpdatePosition switches on
        /// or off, and view_item lists rows in top-to-bottom order.
        /// </summary>
        [Serializable]
        public class MenuItem
        {
            public TextMesh text_name;
            public TextMesh text_pwd;
            public GameObject gg_logo;
            public GameObject edit_name;
            public GameObject edit_pwd;
            public GameObject sign_in;
            public GameObject facebook;
            public GameObject sign_in_as_guest;
            public GameObject manage_bar;
            public GameObject parent;

            public List<ViewItem> view_item;
        }

        /// <summary>
        /// Ignores touches while GG.instance reports loading and reads only the first touch. A
        /// press on a Button stores its command, and the release casts a second ray. The action
        /// runs only if that ray hits a Button with the same command, so dragging off a button and
        /// releasing elsewhere does nothing.
        /// </summary>
        protected virtual void Raycast()
        {
            if (GG.instance.isLoading == false)
            {
                if (Input.touchCount > 0)
                {
                    if (Input.touches[0].phase == TouchPhase.Ended)
                    {
                        // Construct a ray from the current touch coordinates
                        Ray ray = cam.ScreenPointToRay(Input.GetTouch(0).position);
                        RaycastHit hit = new RaycastHit();
                        if (Physics.Raycast(ray, out hit))
                        {
                            if (hit.collider.GetComponent<Button>() != null)
                            {
                                // Commands are compared rather than colliders, so starting on one
                                // button and ending on another with the same command still fires.
                                if (hit.collider.GetComponent<Button>().cmd.ToString() == touch_cache)
                                {
                                    DoAction(touch_cache);
                                    hit.collider.GetComponent<Button>().Activate();
                                }
                            }
                        }
                        else
                        {
                            // Releasing over empty space clears the stored command; releasing over
                            // a collider without a Button leaves it in place.
                            touch_cache = string.Empty;
                        }
                    }
                    else if (Input.touches[0].phase == TouchPhase.Began)
                    {
                        // Construct a ray from the current touch coordinates
                        Ray ray = cam.ScreenPointToRay(Input.GetTouch(0).position);
                        RaycastHit hit = new RaycastHit();
                        if (Physics.Raycast(ray, out hit))
                        {
                            if (hit.collider.GetComponent<Button>() != null)
                            {
                                touch_cache = hit.collider.GetComponent<Button>().cmd.ToString();
                            }
                        }
                    }
                }
            }
        }

        protected virtual void UpdateParam()
        {
            // Only the field named by input_state receives the keyboard text; with none, typing
            // changes nothing.
            if (keyboard != null)
            {
                switch (input_state)
                {
                    case InputState.name:
                        input_name = keyboard.text;
                        break;
                    case InputState.pwd:
                        input_pwd = keyboard.text;
                        break;
                }
            }

            // Once the keyboard closes, no field counts as being edited, so empty fields show
            // their placeholders again.
            if (TouchScreenKeyboard.visible == false)
            {
                input_state = InputState.none;
            }

            // The loader keeps emitting until loader_delay has counted down to zero or below and
            // loading has finished.
            if (GG.instance.loader_delay > 0f)
            {
                GG.instance.loader_delay -= Time.deltaTime;
            }
            else
            {
                if (GG.instance.isLoading == false)
                {
                    GG.instance.loader.enableEmission = false;
                }
            }

            // PORTAIT
            int o = 1;
            // Index 0 selects the portrait layout and 1 the landscape one; only the current
            // orientation's labels are refreshed.
            if (isPortrait())
            {
                o = 0;
            }
            // An empty name shows the Username placeholder, except while that field is being
            // edited, when it shows blank.
            if (input_name == string.Empty)
            {
                menu_item[o].text_name.text = "Username";
                if (input_state == InputState.name)
                {
                    menu_item[o].text_name.text = string.Empty;
                }
            }
            else
            {
                menu_item[o].text_name.text = input_name;
            }

            if (input_pwd == string.Empty)
            {
                menu_item[o].text_pwd.text = "Password";
                if (input_state == InputState.pwd)
                {
                    menu_item[o].text_pwd.text = string.Empty;
                }
            }
            else
            {
                // The password text is never displayed; GetStar receives only its length, for
                // example 6 for a six-character password.
                menu_item[o].text_pwd.text = GG.instance.GetStar(input_pwd.Length);
            }
        }

        /// <summary>
        /// Dispatches a Button command string, and unknown commands do nothing. Sign-in,
        /// registration, exit and open commands also deactivate the keyboard if one was opened.
        /// </summary>
        public virtual void DoAction(string action)
        {
            switch (action)
            {
                case "edit_name":
                    TouchScreenKeyboard.hideInput = true;
                    input_state = InputState.name;
                    // With the keyboard already up, its text is cleared instead of reopening it,
                    // and UpdateParam copies that empty text into the newly selected field on the
                    // next frame.
                    if (TouchScreenKeyboard.visible == false)
                    {
                        // Opens with empty text, no autocorrection, a single line, secure entry
                        // and alert style; the result is kept so UpdateParam can read it.
                        keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, true, true);
                    }
                    else
                    {
                        keyboard.text = string.Empty;
                    }
                    break;
                case "edit_pwd":
                    TouchScreenKeyboard.hideInput = true;
                    input_state = InputState.pwd;
                    if (TouchScreenKeyboard.visible == false)
                    {
                        keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, true, true);
                    }
                    else
                    {
                        keyboard.text = string.Empty;
                    }
                    break;

                // The user name is URL-escaped before it reaches AuthenSSO, while the password is
                // passed as typed.
                case "sign_in":
                    // DO SIGN IN IN GG VIEW CONTROLLER
                    StartCoroutine(GG.instance.AuthenSSO(WWW.EscapeURL(input_name), input_pwd));
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
                case "sign_in_with_facebook":
                    // The Facebook login type is recorded before the login starts and the loader
                    // is shown.
                    GG.instance.login_type = LoginType.Facebook;
                    status_text = "Authenticating Facebook user.";
                    GG.instance.LoginFacebook();
                    GG.instance.Loading();
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
                case "sign_in_as_guest":
					StartCoroutine( GG.instance.AuthenGT() );
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
                case "create_gg_passport":
                    GG.instance.Register();
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
                case "forgot_id":
                    GG.instance.ForgotPwd();
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
                case "exit":
                    GG.instance.Exit();
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
                case "open":
                    // The ad view is marked closed before GG.instance.Open runs.
                    is_ad_open = false;
                    GG.instance.Open();
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
                case "next_step":
                    // Unlike the other commands, this one leaves the keyboard as it is.
                    GG.instance.CompleteGuestLogin();
                    break;
                // Tapping the background only dismisses the keyboard.
                case ".bg":
                    if (keyboard != null)
                        keyboard.active = false;
                    break;
            }
        }

        /// <summary>
        /// Order matters: a tap handled in Raycast changes state that UpdateParam and
        /// UpdatePosition render in the same frame.
        /// </summary>
        void Update()
        {
            // on input controller
            Raycast();

            // update param
            UpdateParam();

            // update position
            UpdatePosition();
        }

        void UpdatePosition()
        {
            // sign in/out
            if (isOpen)
            {
                // PORTRAIT DEVICE
                if (isPortrait())
                {
                    // Only the current orientation's layout is active while the panel is open;
                    // when it is closed, whichever layout was active stays on while the panel
                    // slides away.
                    menu_item[0].parent.SetActive(true);
                    menu_item[1].parent.SetActive(false);

                    // Lerping with 9 * deltaTime covers a fraction of the remaining distance each
                    // frame, so the panel slows as it arrives. Closing uses a slower factor of 6
                    // and a target 20 units below this object.
                    slider.position = Vector3.Lerp(slider.position, transform.position + Vector3.zero, 9 * Time.deltaTime);
                }
                else
                {
                    menu_item[1].parent.SetActive(true);
                    menu_item[0].parent.SetActive(false);

                    slider.position = Vector3.Lerp(slider.position, transform.position + Vector3.zero, 9 * Time.deltaTime);
                }
            }
            else
            {
                slider.position = Vector3.Lerp(slider.position, transform.position + Vector3.down * 20f, 6 * Time.deltaTime);
            }

            // Both exit buttons follow anchor_r, kept 0.33 units to its left each frame.
            exit_btn.transform.position = new Vector3(anchor_r.transform.position.x - 0.33f, exit_btn.transform.position.y, exit_btn.transform.position.z);
            exit_btn2.transform.position = new Vector3(anchor_r.transform.position.x - 0.33f, exit_btn2.transform.position.y, exit_btn2.transform.position.z);

            // MANAGE BAR VIEW
            int o = 1;
            if (isPortrait())
            {
                o = 0;
            }
            // The separator shows only when name-and-password sign-in and at least one other
            // option are both enabled.
            if (show_sso == true)
            {
                if (show_fb == true || show_guest == true)
                {
                    or[o].SetActive(true);
                }
                else
                {
                    or[o].SetActive(false);
                }
            }
            else
            {
                or[o].SetActive(false);
            }

            // Row 0 is never toggled here. In portrait, show_sso drives rows 1 to 3, show_fb row 4
            // and show_guest row 5; in landscape, rows 1, 2 and 3 follow those three flags one
            // each.
            switch (o)// portrait
            {
                case 0:
                    menu_item[o].view_item[1].gameObject.SetActive(show_sso);
                    menu_item[o].view_item[2].gameObject.SetActive(show_sso);
                    menu_item[o].view_item[3].gameObject.SetActive(show_sso);
                    menu_item[o].view_item[4].gameObject.SetActive(show_fb);
                    menu_item[o].view_item[5].gameObject.SetActive(show_guest);
                    break;

                case 1:
                    menu_item[o].view_item[1].gameObject.SetActive(show_sso);
                    menu_item[o].view_item[2].gameObject.SetActive(show_fb);
                    menu_item[o].view_item[3].gameObject.SetActive(show_guest);
                    break;
            }

            // AUTO PLACEMENT
            float accumulate_height = 0f;
            // Only active rows count toward the height. SetActive above takes effect immediately,
            // so rows hidden this frame are already left out.
            foreach (ViewItem o_height in menu_item[o].view_item)
            {
                if (o_height.isActiveAndEnabled == true)
                {
                    accumulate_height += o_height.height;
                }
            }

            // Rows stack downward in a block centred 0.66 units above the slider. For example,
            // with active heights 1 and 2 the total is 3 and first_push is -2.16; the first row
            // lands 1.66 above the slider and the second 0.16 above.
            float first_push = -accumulate_height / 2f - 0.66f;
            float acc_render = 0f;
            for (int i = 0; i < menu_item[o].view_item.Count; i++)
            {
                if (menu_item[o].view_item[i].isActiveAndEnabled == true)
                {
                    acc_render += menu_item[o].view_item[i].height;
                    // Each row is centred half its height below the running total and placed 5
                    // units further along z than the slider.
                    menu_item[o].view_item[i].transform.position = slider.transform.position + Vector3.down * (first_push + acc_render - menu_item[o].view_item[i].height / 2f) + Vector3.forward * 5;
                }
            }
        }

        // FUNCTION MANIPULATOR
        public void Open()
        {
            isOpen = true;
        }

        public void Close()
        {
            isOpen = false;
        }

        /// <summary>
        /// Any orientation other than the two portrait values, landscape included, selects layout
        /// index 1.
        /// </summary>
        public static bool isPortrait()
        {
            return ((Screen.orientation == ScreenOrientation.Portrait ||
                    Screen.orientation == ScreenOrientation.PortraitUpsideDown));
        }

        /// <summary>
        /// Uses the same stacking as the menu rows, but centres the block 0.93 units above
        /// ad_slider, sets rows 10 units along z, and runs only when called rather than every
        /// frame.
        /// </summary>
        public void AlignAds()
        {
            float accumulate_height = 0f;
            foreach (ViewItem o_height in ads_view_item)
            {
                if (o_height.isActiveAndEnabled == true)
                {
                    accumulate_height += o_height.height;
                }
            }

            float first_push = -accumulate_height / 2f - 0.93f;
            float acc_render = 0f;
            for (int i = 0; i < ads_view_item.Length; i++)
            {
                if (ads_view_item[i].isActiveAndEnabled == true)
                {
                    acc_render += ads_view_item[i].height;
                    ads_view_item[i].transform.position = ad_slider.transform.position + Vector3.down * (first_push + acc_render - ads_view_item[i].height / 2f) + Vector3.forward * 10;
                }
            }
        }
    }
}
