 /*
  * Grid cell sprite that tracks the gnome or package occupying it, highlights itself as a hint,
  * and animates in as platforms shift. Gnome triggers staying inside it become the gnome's entered
  * cell. Locking assigns a package and disables the collider. Prepare and Move form a pair that
  * hides, lowers and then raises the cell back into view.
  */
 using DG.Tweening;
 using DG.Tweening.Plugins.Core.PathCore;
 using DG.Tweening.Plugins.Options;
 using Manager;
 using UnityEngine;
 using UnityEngine.Serialization;
 
 namespace Items
 {
     [RequireComponent(typeof(SpriteRenderer))]
     [RequireComponent(typeof(BoxCollider2D))]
     [RequireComponent(typeof(Rigidbody2D))]
     public class Frame : MonoBehaviour
     {
         public bool IsUnderHint { get; set; }
 
         /// <summary>
         /// A cell counts as empty only when neither a gnome nor a package is assigned.
         /// </summary>
         public bool IsEmpty => Gnome == null && Package == null;
 
         private BoxCollider2D _boxCollider2D;
         /// <summary>
         /// Fetches the renderer lazily, so size works even if read before Awake has run.
         /// </summary>
         public Vector2 size
         {
             get
             {
                 if (_renderer == null)
                 {
                     _renderer = GetComponent<SpriteRenderer>();
                 }
                 return _renderer.bounds.size;
             }
         }
         private SpriteRenderer _renderer;
         public Gnome Gnome { get; set; }
 
         public Package Package { get; set; }
 
         [Header("FX")]
         public ParticleSystem MiningParticles;
         public SpriteRenderer Circle;
 
         private void Awake()
         {
             // Находим компоненты, в которых изменяем данные
             _renderer = GetComponent<SpriteRenderer>();
             _boxCollider2D = GetComponent<BoxCollider2D>();
         }
 
         // Смена ячейки
         private void OnTriggerStay2D(Collider2D other)
         {
             if (other.CompareTag("GnomeTrigger"))
             {
                 var gnome = other.transform.parent.GetComponent<Gnome>();
                 // Only reassigns when the gnome stands on a different cell, so its current cell
                 // is never reported as entered.
                 if (!gnome.frame.Equals(this)) gnome.enteredFrame = this;
             }
         }
 
         // Показать выделение ячейки
         public void ShowHint()
         {
             IsUnderHint = true;
             Circle.gameObject.SetActive(true);
             _renderer.DOColor(new UnityEngine.Color(0.81960785f, 1f, 0.4117647f), 0.3f);
             // RemoveHint divides by the same factor, so calls must alternate: size 1 becomes 1.5
             // then 1, but two ShowHint calls give 2.25.
             _boxCollider2D.size *= 1.5f; 
         }
         
         // Убрать выделение ячейки
         public void RemoveHint()
         {
             IsUnderHint = false;
             Circle.gameObject.SetActive(false);
             _renderer.DOColor(UnityEngine.Color.white, 0.3f);
             _boxCollider2D.size /= 1.5f;
         }
 
         // Залочить
         public void Lock(Package packageToLock)
         {
             // With the collider off, trigger callbacks stop, so gnomes cannot enter a locked
             // cell.
             _boxCollider2D.enabled = false;
             Package = packageToLock;
         }
 
         // Разлочить
         public void Unlock()
         {
             _boxCollider2D.enabled = true;
             Package = null;
         }
 
         #region Перемещения
 
         public void Move(PlatformManager platformManager)
         {
             _renderer.DOFade(1, platformManager.TransitionTime / 4f);
             // SetRelative makes both moves offsets. Given Prepare(2), the cell sits 2.5 lower,
             // rises 0.5, then after completion moves 2 back to its start.
             transform.DOMoveY(0.5f, platformManager.TransitionTime / 4f).SetDelay(0.2f).SetRelative().OnComplete( () =>
             {
                 transform.DOMoveY(platformManager.deltaY, platformManager.TransitionTime)
                     .SetEase(Ease.InExpo).SetRelative();
             });
             if(Gnome != null) Gnome.PlayJumpAnimation();
             if(Package != null) Package.PlayJumpAnimation();
         }
 
         public void Prepare(float deltaY)
         {
             // A zero duration makes the cell transparent at once.
             _renderer.DOFade(0, 0);
             var newPosition = transform.position;
             newPosition.y -= deltaY + 0.5f;
             transform.position = newPosition;
         }
 
         #endregion
     }
 }
